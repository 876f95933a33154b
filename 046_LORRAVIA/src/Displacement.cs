/*
 * Describes a displacement condition as a preset plus a vector of three per-axis settings. The
 * DimensionDisplacements getter treats the preset as authoritative: each read rewrites the free or
 * restrained state of the three axes to match it. DISPLACE, and any preset the switch does not
 * list, leaves the per-axis values as they were set. Loading remaps integer presets from older
 * files before converting file labels back to enum values, then fills the existing vector in
 * place.
 */
namespace LORRAVIA
{
    public class Displacement : PropertyChangedRaiser, IXMLConvertible
    {
        private DisplacementType _preset;
        private DisplacementVector _dimensionDisplacements;
        /// <summary>
        /// The vector reference is stored as given, so the caller and this object share the same
        /// axis objects.
        /// </summary>
        public Displacement(DisplacementType preset, DisplacementVector dimensionDisplacements)
        {
            _preset = preset;
            _dimensionDisplacements = dimensionDisplacements;
        }

        /// <summary>
        /// Deep-copies the axes through the DisplacementVector copy constructor. Reading
        /// other.DimensionDisplacements first applies other's preset to other's own axes.
        /// </summary>
        public Displacement(Displacement other)
        {
            Preset = other.Preset;
            _dimensionDisplacements = new DisplacementVector(other.DimensionDisplacements);
        }

        /// <summary>
        /// Remaps an integer preset read from a file whose version is non-zero and at most 2.003,
        /// using a fixed table that swaps the pairs 3/4 and 5/6. For example, a stored 3 becomes 4
        /// and a 6 becomes 5. The values 0, 1, 2, 7 and 8, inputs outside 0–8, and every other
        /// version pass through unchanged.
        /// </summary>
        private int convert_displacement_type_v2_003(int input, double version)
        {
            int output = input;
            if (version != 0 && version <= 2.003)
            {
                int[] newValues = new int[] { 0, 1, 2, 4, 3, 6, 5, 7, 8 };
                if (input >= 0 && input < 9)
                {
                    output = newValues[input];
                }
            }
            return output;
        }

        public void fromXML(XObjectElement xDisplacement, XDocumentWithMetadata xDoc)
        {
            string data = xDisplacement.Item("Preset", EnumViewConverter.GetEnumFileLabel(_preset));
            double version = xDoc.getVersionMetadata("RS3_FILE_VERSION");
            // Only a purely numeric Preset string is remapped. A textual file label skips the
            // conversion and goes straight to the enum lookup.
            if (int.TryParse(data, out var intVal)) data = convert_displacement_type_v2_003(intVal, version).ToString();
            _preset = (DisplacementType)EnumViewConverter.GetEnumValueFromFileLabel(typeof(DisplacementType), data);
            // Requires _dimensionDisplacements to be non-null, because the stored axes are updated
            // in place rather than replaced.
            _dimensionDisplacements.fromXML(xDisplacement.ObjectElement("DisplacementVector"), xDoc);
        }

        public XObjectElement toXML(XObjectElement xDisplacement, XDocumentWithMetadata xDoc)
        {
            // The field is used here rather than the DimensionDisplacements property, so saving
            // does not apply the preset to the axes first.
            xDisplacement.Item("Preset", EnumViewConverter.GetEnumFileLabel(_preset));
            xDisplacement.Add(_dimensionDisplacements.toXML(new XObjectElement("DisplacementVector", typeof(DisplacementVector)), xDoc));

            return xDisplacement;
        }
        public DisplacementType Preset
        {
            get { return _preset; }
            set
            {
                if (_preset != value)
                {
                    var oldValue = _preset;
                    _preset = value;
                    RaisePropertyChanged(nameof(Preset), oldValue, value);
                }
            }
        }

        public DisplacementVector DimensionDisplacements
        {
            get
            {
                // For example, RESTRAIN_XZ restrains Item1 and Item3 (type DISPLACEMENT, value 0)
                // and frees Item2. The setters raise notifications only for values that actually
                // change, so repeated reads with an unchanged preset are quiet after the first.
                switch (Preset)
                {
                    case DisplacementType.FREE_XYZ:
                        _dimensionDisplacements.Item1.IsFree = true;
                        _dimensionDisplacements.Item2.IsFree = true;
                        _dimensionDisplacements.Item3.IsFree = true;
                        break;
                    case DisplacementType.RESTRAIN_X:
                        _dimensionDisplacements.Item1.Restrain();
                        _dimensionDisplacements.Item2.IsFree = true;
                        _dimensionDisplacements.Item3.IsFree = true;
                        break;
                    case DisplacementType.RESTRAIN_Y:
                        _dimensionDisplacements.Item1.IsFree = true;
                        _dimensionDisplacements.Item2.Restrain();
                        _dimensionDisplacements.Item3.IsFree = true;
                        break;
                    case DisplacementType.RESTRAIN_Z:
                        _dimensionDisplacements.Item1.IsFree = true;
                        _dimensionDisplacements.Item2.IsFree = true;
                        _dimensionDisplacements.Item3.Restrain();
                        break;
                    case DisplacementType.RESTRAIN_YZ:
                        _dimensionDisplacements.Item1.IsFree = true;
                        _dimensionDisplacements.Item2.Restrain();
                        _dimensionDisplacements.Item3.Restrain();
                        break;
                    case DisplacementType.RESTRAIN_XZ:
                        _dimensionDisplacements.Item1.Restrain();
                        _dimensionDisplacements.Item2.IsFree = true;
                        _dimensionDisplacements.Item3.Restrain();
                        break;
                    case DisplacementType.RESTRAIN_XY:
                        _dimensionDisplacements.Item1.Restrain();
                        _dimensionDisplacements.Item2.Restrain();
                        _dimensionDisplacements.Item3.IsFree = true;
                        break;
                    case DisplacementType.RESTRAIN_XYZ:
                        _dimensionDisplacements.Item1.Restrain();
                        _dimensionDisplacements.Item2.Restrain();
                        _dimensionDisplacements.Item3.Restrain();
                        break;
                    case DisplacementType.DISPLACE:
                        break;
                }
                return _dimensionDisplacements;
            }
        }
    }
}
