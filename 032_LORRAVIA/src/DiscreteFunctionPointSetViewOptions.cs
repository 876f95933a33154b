/*
 * Holds the display settings of a discrete function point set as categorised properties for a
 * property grid. Every setter stores a value and raises a change notification only when the new
 * value differs from the current one, so bound views update only on real edits.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace LORRAVIA
{
    /// <summary>
    /// ExpandableObjectConverter lets the whole object appear as one collapsible "View Options"
    /// node in a property grid.
    /// </summary>
    [TypeConverter(typeof(ExpandableObjectConverter))]
    [DisplayName("View Options")]
    public class DiscreteFunctionPointSetViewOptions : ViewOptionsBase
    {
        /// <summary>
        /// Defaults: coloured points are drawn, with a point size of 3.
        /// </summary>
        private bool _drawColourPoints = true;
        private string _funcType;
        private float _pointSize = 3f;
        /// <summary>
        /// DataTypes holds the list of choices and DataType the selected entry. They are separate
        /// properties, each notifying on its own.
        /// </summary>
        private ObservableCollection<string> _dataTypes;
        private string _dataType;

        [Category("View Options")]
        [DisplayName("Draw Color Points")]
        public bool DrawColourPoints
        {
            get => _drawColourPoints;
            set
            {
                if (_drawColourPoints != value)
                {
                    _drawColourPoints = value;
                    RaisePropertyChanged(nameof(DrawColourPoints));
                }
            }
        }

        [Category("View Options")]
        [DisplayName("Point Size")]
        public float PointSize
        {
            get => _pointSize;
            set
            {
                // float.Equals treats NaN as equal to NaN, so setting NaN twice notifies only
                // once.
                if (!_pointSize.Equals(value))
                {
                    _pointSize = value;
                    RaisePropertyChanged(nameof(PointSize));
                }
            }
        }

        [Category("View Options")]
        [DisplayName("Function Type")]
        public string FunctionType
        {
            get => _funcType;
            set
            {
                if (_funcType != value)
                {
                    _funcType = value;
                    RaisePropertyChanged(nameof(FunctionType));
                }
            }
        }

        [Category("View Options")]
        [DisplayName("Data Type")]
        public ObservableCollection<string> DataTypes
        {
            get => _dataTypes;
            set
            {
                // The comparison is by reference, so assigning a different collection with equal
                // contents still notifies.
                if (_dataTypes != value)
                {
                    _dataTypes = value;
                    RaisePropertyChanged(nameof(DataTypes));
                }
            }
        }

        public string DataType
        {
            get => _dataType;
            set
            {
                if (_dataType != value)
                {
                    _dataType = value;
                    RaisePropertyChanged(nameof(DataType));
                }
            }
        }
    }
}
