/*
 * Holds three view settings: whether colour points are drawn, the point size and a contour
 * interval count. Each setter stores a new value and passes the property's own name to
 * RaisePropertyChanged from ViewOptionsBase, but only when the value really changes. The
 * ExpandableObjectConverter attribute lets a property grid expand the object into these entries.
 */
using System;
using LORRAVIAInterpolation;
using System.Windows;
using System.Windows.Media;

using System.ComponentModel;
using System.ComponentModel.Design.Serialization;
using LORRAVIA.UserInterface;

namespace LORRAVIA
{
    /// <summary>
    /// View settings 
    /// </summary>
    [TypeConverter(typeof(ExpandableObjectConverter))]
    [DisplayName("View Options")]
    public class PWPPointSetViewOptions : ViewOptionsBase
    {
        #region Member Variables
        private bool _drawColourPoints = true;

        private float _pointSize = 3;

        private int _contourIntervals = 1;
        
        #endregion

        #region Constructors

        public PWPPointSetViewOptions()
        {

            // This repeats the field initializer, so drawing stays on by default either way.
            _drawColourPoints = true;
            
        }
        #endregion

        #region Public Properties

        /// <summary>
        /// Whether points should be drawn or not
        /// </summary>
        [Category("View Options"), DisplayName("Draw Color Points")]
        public bool DrawColourPoints
        {
            get { return _drawColourPoints; }
            set
            {
                // Comparing first means setting an unchanged value raises no change notification.
                if (this._drawColourPoints != value)
                {
                    this._drawColourPoints = value;
                    // The string must match the property name exactly, so renaming the property
                    // means updating it here too.
                    this.RaisePropertyChanged("DrawColourPoints");
                }
            }
        }

        /// <summary>
        /// The size of the points rendered in the view
        /// </summary>
        [Category("View Options"), DisplayName("Point Size")]
        public float PointSize
        {
            get { return _pointSize; }
            set
            {
                // float.Equals compares exactly, so 3 to 3.0f raises nothing, while 3 to 3.0001f
                // notifies.
                if (!_pointSize.Equals(value))
                {
                    this._pointSize = value;
                    this.RaisePropertyChanged("PointSize");
                }
            }
        }

        /// <summary>
        /// The number of intervals in u & v to show contour lines
        /// </summary>
        [Category("View Options"), DisplayName("Contour Intervals")]
        public int ContourIntervals
        {
            get { return _contourIntervals; }
            set
            {
                // No range is checked, so zero or negative counts are stored and notified as
                // given.
                if (_contourIntervals != value)
                {
                    this._contourIntervals = value;
                    this.RaisePropertyChanged("ContourIntervals");
                }
            }
        }
        #endregion


    }

}
