/*
 * Holds the settings for topographic annotation lines, labels and colors, and raises
 * PropertyChanged from every setter so a bound property grid or view can react. SetDefaultValues
 * derives the major line spacing from a mesh height and resets most of the other options.
 * toSerialObject and fromSerialObject write and read all nine backing fields in one fixed order.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;

namespace LORRAVIA
{
    public class TopoGraphicAnnotationViewOptions : INotifyPropertyChanged, ISerialHierarchicalConvertible
    {
        /// <summary>
        /// Target number of major intervals across the mesh height, used by SetDefaultValues.
        /// </summary>
        private readonly int defaultNumberOfIntervals = 10;

        /// <summary>
        /// Candidate spacings. SetDefaultValues picks the entry closest to the raw interval, and a
        /// tie goes to the entry listed first because OrderBy is a stable sort.
        /// </summary>
        private readonly double[] niceNumbers =
        {
            0.1,
            0.5,
            1.0,
            2.0,
            4.0,
            5.0,
            10.0,
            20.0,
            50.0,
            100.0,
            200.0,
            500.0,
            1000.0
        };

        private double _spacing;
        private bool _useMinorLines;
        private double _offset;
        private int _numMinorBetweenMajor;
        private bool _showLabels;
        private bool _showLabelBackGround;
        private bool _colorLabelText;
        private bool _showColors;
        private bool _showColorsLegend;

        public const string FileLabel = "TopoGraphicAnnotationViewOptions";

        /// <summary>
        /// Example: meshHeight 37 gives an interval of 3.7, and the nearest nice value is 4.0
        /// (distance 0.3), so Spacing becomes 4.0. meshHeight 30 gives 3.0, which is equally far
        /// from 2.0 and 4.0, so 2.0 wins as the earlier entry. A zero or negative height gives 0.1.
        /// ShowLabelBackGround and ColorLabelText keep their current values.
        /// </summary>
        public void SetDefaultValues(double meshHeight)
        {
            var intervalHeight = meshHeight / defaultNumberOfIntervals;
            var nice = niceNumbers.OrderBy(item => Math.Abs(intervalHeight - item)).First();
            Spacing = nice;
            Offset = 0.0;
            NumMinorBetweenMajor = 10;
            ShowLabels = true;
            UseMinorLines = true;
            ShowColorsLegend = false;
            ShowColors = true;
        }

        [DisplayName("Spacing")]
        [DisplayProperty(null, "Spacing")]
        [Category("Spacing")]
        public double Spacing
        {
            get { return _spacing; }
            // Raises PropertyChanged on every assignment, even when the value is unchanged; all
            // the other setters follow the same pattern.
            set
            {
                _spacing = value;
                NotifyPropertyChanged();
            }
        }

        [DisplayName("Show Minor Lines")]
        [DisplayProperty(null, "UseMinorLines")]
        [Category("Spacing")]
        public bool UseMinorLines
        {
            get { return _useMinorLines; }
            set
            {
                _useMinorLines = value;
                NotifyPropertyChanged();
            }
        }

        [DisplayName("Offset")]
        [DisplayProperty(null, "Offset")]
        [Category("Spacing")]
        public double Offset
        {
            get { return _offset; }
            set
            {
                _offset = value;
                NotifyPropertyChanged();
            }
        }


        [DisplayName("Number of Minor Lines")]
        [DisplayProperty(null, "NumMinorBetweenMajor")]
        [Category("Spacing")]
        public int NumMinorBetweenMajor
        {
            get { return _numMinorBetweenMajor; }
            set
            {
                _numMinorBetweenMajor = value;
                NotifyPropertyChanged();
            }
        }

        [DisplayName("Show Labels")]
        [Category("Label")]
        [DisplayProperty(null, "ShowLabels")]
        public bool ShowLabels
        {
            get { return _showLabels; }
            set
            {
                _showLabels = value;
                NotifyPropertyChanged();
            }
        }

        [DisplayName("Show Label Background")]
        [Category("Label")]
        [DisplayProperty(null, "ShowLabelBackGround")]
        public bool ShowLabelBackGround
        {
            get { return _showLabelBackGround; }
            set
            {
                _showLabelBackGround = value;
                NotifyPropertyChanged();
            }
        }

        [DisplayName("Color Label Text")]
        [DisplayProperty(null, "ColorLabelText")]
        [Category("Label")]
        public bool ColorLabelText
        {
            get { return _colorLabelText; }
            set
            {
                _colorLabelText = value;
                NotifyPropertyChanged();
            }
        }

        [DisplayName("Show Colors")]
        [DisplayProperty(null, "ShowColors")]
        public bool ShowColors
        {
            get { return _showColors; }
            set
            {
                _showColors = value;
                NotifyPropertyChanged();
            }
        }

        [DisplayName("Show Colors Legend")]
        [DisplayProperty(null, "ShowColorsLegend")]
        public bool ShowColorsLegend
        {
            get { return _showColorsLegend; }
            set
            {
                _showColorsLegend = value;
                NotifyPropertyChanged();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling property's name, so the setters pass no argument;
        /// nothing is raised when no handler is attached.
        /// </summary>
        protected void NotifyPropertyChanged([CallerMemberName] string propertyName = null)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }


        /// <summary>
        /// This write order is the stored format. fromSerialObject must read the same types in
        /// exactly this sequence, so adding or reordering a field means changing both methods
        /// together.
        /// </summary>
        public SerialHierarchicalObjectElement toSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
        {
            shObject.Write(_spacing);
            shObject.Write(_useMinorLines);
            shObject.Write(_offset);
            shObject.Write(_numMinorBetweenMajor);
            shObject.Write(_showLabels);
            shObject.Write(_showLabelBackGround);
            shObject.Write(_colorLabelText);
            shObject.Write(_showColors);
            shObject.Write(_showColorsLegend);
            return shObject;
        }

        /// <summary>
        /// Assigns the backing fields directly, so loading raises no PropertyChanged events and
        /// listeners are not told about the loaded values.
        /// </summary>
        public void fromSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
        {
            _spacing = shObject.ReadDouble();
            _useMinorLines = shObject.ReadBoolean();
            _offset = shObject.ReadDouble();
            _numMinorBetweenMajor = shObject.ReadInt32();
            _showLabels = shObject.ReadBoolean();
            _showLabelBackGround = shObject.ReadBoolean();
            _colorLabelText = shObject.ReadBoolean();
            _showColors = shObject.ReadBoolean();
            _showColorsLegend = shObject.ReadBoolean();
        }
    }
}
