/*
 * Extends the non-uniform point load with two more numbers, a top magnitude and a change in
 * magnitude per unit length. These two values are carried through cloning, copying, default reset
 * and XML round trips. Each override calls the NonUniformLoad version first, so that class handles
 * the point list and interpolated table and this one handles only the two extra fields. The public
 * properties raise change notifications with old and new values, while the copy, reset and XML
 * paths write the fields directly and raise none.
 */
using System.Windows;
using System.ComponentModel;
namespace LORRAVIA
{
    public class ElevationLoad : NonUniformLoad
    {
        public override Load clone()
        {
            var retData = new ElevationLoad();
            // copyFrom fills the new instance's point list and table from this one before the two
            // extra fields are assigned.
            retData.copyFrom(this);
            retData._topElevationMagnitude = this._topElevationMagnitude;
            retData._deltaElevationPerUnitLength = this._deltaElevationPerUnitLength;

            return retData;
        }

        public override void copyFrom(Load temp)
        {
            base.copyFrom(temp);
            // Expects temp to be an ElevationLoad; both values are read through its public getters
            // after the base copy has replaced the points.
            _topElevationMagnitude = (temp as ElevationLoad).TopElevationMagnitude;
            _deltaElevationPerUnitLength = (temp as ElevationLoad).DeltaElevationPerUnitLength;
        }

        public override void restoreDefaults(Units units)
        {
            // The base reset replaces the points and the interpolated table with empty ones before
            // the two magnitudes are reset through the unit conversion.
            base.restoreDefaults(units);
            _topElevationMagnitude = units.convert_force(0, 3);
            _deltaElevationPerUnitLength = units.convert_force_per_length(0, 3);
        }

        public override void ConvertToUnit(Units oldUnit, Units newUnit)
        {
        }

        public override XObjectElement toXML(XObjectElement xLoad, XDocumentWithMetadata xDoc)
        {
            base.toXML(xLoad, xDoc);
            // Written after the base output, so these two items sit in the same load element as
            // the point sections; fromXML reads them back by the same keys.
            xLoad.Item("TopMagnitude", _topElevationMagnitude);
            xLoad.Item("DeltaMagnitude", _deltaElevationPerUnitLength);
            
            return xLoad;
        }

        public override void fromXML(XObjectElement xLoad, XDocumentWithMetadata xDoc)
        {
            base.fromXML(xLoad, xDoc);
            // The current field value goes in with the key, and whatever comes back replaces the
            // field.
            this._topElevationMagnitude = xLoad.Item("TopMagnitude", this._topElevationMagnitude);
            this._deltaElevationPerUnitLength = xLoad.Item("DeltaMagnitude", this._deltaElevationPerUnitLength);
        }

        #region // Private Variables //
        private double _topElevationMagnitude = 1;
        private double _deltaElevationPerUnitLength = 1;
        #endregion

        [DisplayName("Top Magnitude"), SearchableProperty(true,true)]
        public double TopElevationMagnitude
        {
            get { return _topElevationMagnitude; }
            set 
            {
                if (_topElevationMagnitude != value)
                {
                    double oldValue = _topElevationMagnitude;
                    _topElevationMagnitude = value;
                    RaisePropertyChanged("TopElevation", oldValue, value);
                }
            }
        }

        [DisplayName("Delta Magnitude"), SearchableProperty(true,true)]
        public double DeltaElevationPerUnitLength
        {
            get { return _deltaElevationPerUnitLength; }
            set 
            {
                if (_deltaElevationPerUnitLength != value)
                {
                    double oldValue = _deltaElevationPerUnitLength;
                    _deltaElevationPerUnitLength = value;
                    RaisePropertyChanged("DeltaElevation", oldValue, value);
                }
            }
        }
    }
}
