/*
 * Holds two bindable flags for showing the upper and lower cuts of a section node, edited in a
 * property grid as an expandable View Options object. Each setter raises a change notification
 * only when the value actually changes.
 */
using System.ComponentModel;

namespace LORRAVIA
{
    /// <summary>
    /// This is the viewoption class for Section Node
    /// It allows the user changes the view based on their choice
    /// </summary>
    [TypeConverter(typeof(ExpandableObjectConverter))]
    [DisplayName("View Options")]
    public class SectionNodeViewOptions : ViewOptionsBase
    {
        /// <summary>
        /// Both default to false, so neither cut is shown until it is turned on.
        /// </summary>
        private bool _displayUpperCut;
        private bool _displayLowerCut;

        public SectionNodeViewOptions()
        {
        }

        [Category("View Options")]
        [DisplayName("Show Upper Cut")]
        public bool DisplayUpperCut
        {
            get { return _displayUpperCut; }
            set
            {
                if (value != _displayUpperCut)
                {
                    _displayUpperCut = value;
                    RaisePropertyChanged("DisplayUpperCut");
                }
            }
        }

        [Category("View Options")]
        [DisplayName("Show Lower Cut")]
        public bool DisplayLowerCut
        {
            get { return _displayLowerCut; }
            set
            {
                if (_displayLowerCut != value)
                {
                    _displayLowerCut = value;
                    RaisePropertyChanged("DisplayLowerCut");
                }
            }
        }
    }
}
