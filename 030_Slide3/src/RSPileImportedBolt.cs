/*
 * Holds an imported pile entry: an ID, name, colour, length, cross-section type and number of
 * sections. Each setter raises a change notification.
 */
using System.Windows.Media;
using LORRAVIA;


namespace Slide3
{
    public class RSPileImportedBolt : PropertyChangedRaiser
    {
        private string _id;
        private string _name;
        private Color _colour;

        private double _length;

        private ePileSectionType _cross_section_type;
        private int _num_sections;

        /// <summary>
        /// Only the ID and name are set. The colour stays at default(Color), with all channels
        /// zero, and the length and section count stay at zero.
        /// </summary>
        public RSPileImportedBolt() : base() { _id = _name = ""; }

        public RSPileImportedBolt(string id, string name, Color c) : base()
        {
            _id = id;
            _colour = c;
            _name = name;
        }

        /// <summary>
        /// Chains to the three-argument constructor, so the ID, name and colour are set first.
        /// </summary>
        public RSPileImportedBolt(string id, string name, Color c, double length, ePileSectionType crossSectionType, int num_sections) : this(id, name, c)
        {
            _length = length;

            _cross_section_type = crossSectionType;
            _num_sections = num_sections;
        }

        /// <summary>
        /// Exposes the private _id under the name GUID.
        /// </summary>
        public string GUID { get { return _id; } set { _id = value; RaisePropertyChanged("GUID"); } }
        public string Name { get { return _name; } set { _name = value; RaisePropertyChanged("Name"); } }
        public Color Colour
        {
            get
            {
                return _colour;
            }
            set
            {
                // The colour setter raises only on a real change and passes both old and new
                // values; the other setters raise on every set.
                if (_colour != value)
                {
                    Color oldValue = _colour;
                    _colour = value;
                    RaisePropertyChanged("Colour", oldValue, value, null);
                }
            }
        }

        public double Length { get { return _length; } set { _length = value; RaisePropertyChanged("Length"); } }

        public ePileSectionType CrossSectionType { get { return _cross_section_type; } set { _cross_section_type = value; RaisePropertyChanged("CrossSectionType"); } }
        public int NumSections { get { return _num_sections; } set { _num_sections = value; RaisePropertyChanged("NumSections"); } }

    }
}
