/*
 * Holds one material plane for the slope wizard: an elevation at the left and at the right, and a
 * material ID. Every setter raises a change notification with the old and new values, even when
 * the value is unchanged.
 */
using LORRAVIA;

namespace Slide3
{
    public class SlopeWizard_MaterialPlane : PropertyChangedRaiser
    {
        private double _elevation_left;
        private double _elevation_right;
        private string _materialID;

        public SlopeWizard_MaterialPlane()
        {
            // The setters run here, so notifications fire during construction.
            restoreDefaults();
        }
        public SlopeWizard_MaterialPlane(double left, double right, string material)
        {
            // The right elevation is set before the left; this only changes the order in which
            // notifications fire.
            elevation_right = right;
            elevation_left = left;
            MaterialID = material;
        }

        public void restoreDefaults()
        {
            elevation_left = 0;
            elevation_right = 0;
            MaterialID = "";
        }

        public double elevation_left { get { return _elevation_left; } set { double old = _elevation_left; _elevation_left = value; RaisePropertyChanged("elevation_left", old, value); } }
        public double elevation_right { get { return _elevation_right; } set { double old = _elevation_right; _elevation_right = value; RaisePropertyChanged("elevation_right", old, value); } }
        public string MaterialID { get { return _materialID; } set { string old = _materialID; _materialID = value; RaisePropertyChanged("MaterialID", old, value); } }
    }
}
