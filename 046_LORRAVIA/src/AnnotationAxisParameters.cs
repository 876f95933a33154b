/*
 * Holds the settings of an axis annotation on top of the text-annotation settings it inherits.
 * These are the decimal places, a global-coordinates flag, a custom-spacing flag with a spacing
 * point, six per-side visibility flags and separate X, Y and Z spacings. Each property setter
 * stores the new value and raises a change notification under the property's own name only when
 * the value differs. init_vars fills in the defaults after the base defaults. toSerialObject
 * writes the fields in a fixed order after the base fields, and both fromSerialObject overloads
 * must read them back in exactly that order.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows.Threading;
using System.Xml.Linq;
using LORRAVIA;
using devDept.Geometry;


namespace LORRAVIA
{
    public class AnnotationAxisParameters : AnnotationWithTextParameters
    {
        public AnnotationAxisParameters(eAnnotationType annotation_type) : base(annotation_type) { }

        /// <summary>
        /// Calls the base first so the inherited defaults exist before these are set. Custom
        /// spacing starts off with a spacing point of (1, 1, 1), all six sides shown, each axis
        /// spacing 1 and three decimal places. _axis_coordinates_global is not set here, so it
        /// keeps the nullable default of null until assigned.
        /// </summary>
        protected override void init_vars()
        {
            base.init_vars();
            _is_custom_axis_spacing = false;
            _custom_axis_spacing_val = new Point3D(1, 1, 1);

            _axis_style_top = true;
            _axis_style_back = true;
            _axis_style_right = true;
            _axis_style_bottom = true;
            _axis_style_front = true;
            _axis_style_left = true;

            _axis_spacing_x = 1;
            _axis_spacing_y = 1;
            _axis_spacing_z = 1;

            _num_decimal_places = 3;
                
        }

        /// <summary>
        /// Written and read as an Int32 by the serialization methods below.
        /// </summary>
        int _num_decimal_places;
        [System.ComponentModel.Category("Text")]
        [DisplayName("Decimal Places")]
        public int num_decimal_places
        {
            get => _num_decimal_places;
            // Assigns first and compares afterwards, so the field always takes the value but
            // listeners hear only real changes; setting 3 when it already holds 3 raises nothing.
            set
            {
                var old_val = _num_decimal_places;
                _num_decimal_places = value;

                if (old_val != value)
                    RaisePropertyChanged("num_decimal_places");
            }
        }

        /// <summary>
        /// Nullable flag: moving from null to true or false counts as a change, because lifted !=
        /// treats null as different from any value. It is not written or read by the serialization
        /// methods in this class.
        /// </summary>
        bool? _axis_coordinates_global;
        [System.ComponentModel.Category("Axis")]
        [DisplayName("Global Coordinates")]
        public bool? axis_coordinates_global
        {
            get => _axis_coordinates_global;
            set
            {
                var old_val = _axis_coordinates_global;
                _axis_coordinates_global = value;

                if (old_val != value)
                    RaisePropertyChanged("axis_coordinates_global");
            }
        }

        /// <summary>
        /// Must hold a value when toSerialObject runs, because it is written through .Value.
        /// </summary>
        bool? _is_custom_axis_spacing;
        [System.ComponentModel.Category("Axis")]
        [DisplayName("Custom Spacing")]
        public bool? is_custom_axis_spacing
        {
            get => _is_custom_axis_spacing;
            set
            {
                var old_val = _is_custom_axis_spacing;
                _is_custom_axis_spacing = value;

                if (old_val != value)
                    RaisePropertyChanged("is_custom_axis_spacing");
            }
        }

        private Point3D _custom_axis_spacing_val;
        [System.ComponentModel.Category("Axis")]
        [DisplayName("Spacing Value")]
        public Point3D custom_axis_spacing_val
        {
            get => _custom_axis_spacing_val;
            // Compares before assigning, unlike the other setters, but the outcome is the same:
            // notification only on a difference.
            set
            {
                if (_custom_axis_spacing_val != value)
                {
                    _custom_axis_spacing_val = value;
                    RaisePropertyChanged("custom_axis_spacing_val");
                }
            }
        }

        /// <summary>
        /// The six side flags share one pattern and are serialized in the order top, back, right,
        /// bottom, front, left, which differs from their declaration order.
        /// </summary>
        bool? _axis_style_top;
        [System.ComponentModel.Category("Axis")]
        [DisplayName("Show Top")]
        public bool? axis_style_top
        {
            get => _axis_style_top;
            set
            {
                var old_val = _axis_style_top;
                _axis_style_top = value;

                if (old_val != value)
                    RaisePropertyChanged("axis_style_top");
            }
        }

        bool? _axis_style_bottom;
        [System.ComponentModel.Category("Axis")]
        [DisplayName("Show Bottom")]
        public bool? axis_style_bottom
        {
            get => _axis_style_bottom;
            set
            {
                var old_val = _axis_style_bottom;
                _axis_style_bottom = value;

                if (old_val != value)
                    RaisePropertyChanged("axis_style_bottom");
            }
        }

        bool? _axis_style_left;
        [System.ComponentModel.Category("Axis")]
        [DisplayName("Show Left")]
        public bool? axis_style_left
        {
            get => _axis_style_left;
            set
            {
                var old_val = _axis_style_left;
                _axis_style_left = value;

                if (old_val != value)
                    RaisePropertyChanged("axis_style_left");
            }
        }

        bool? _axis_style_right;
        [System.ComponentModel.Category("Axis")]
        [DisplayName("Show Right")]
        public bool? axis_style_right
        {
            get => _axis_style_right;
            set
            {
                var old_val = _axis_style_right;
                _axis_style_right = value;

                if (old_val != value)
                    RaisePropertyChanged("axis_style_right");
            }
        }

        bool? _axis_style_front;
        [System.ComponentModel.Category("Axis")]
        [DisplayName("Show Front")]
        public bool? axis_style_front
        {
            get => _axis_style_front;
            set
            {
                var old_val = _axis_style_front;
                _axis_style_front = value;

                if (old_val != value)
                    RaisePropertyChanged("axis_style_front");
            }
        }

        bool? _axis_style_back;
        [System.ComponentModel.Category("Axis")]
        [DisplayName("Show Back")]
        public bool? axis_style_back
        {
            get => _axis_style_back;
            set
            {
                var old_val = _axis_style_back;
                _axis_style_back = value;

                if (old_val != value)
                    RaisePropertyChanged("axis_style_back");
            }
        }

        /// <summary>
        /// Per-axis spacings, serialized as doubles in X, Y, Z order after the six side flags.
        /// </summary>
        double _axis_spacing_x;
        [System.ComponentModel.Category("Axis")]
        [DisplayName("X Spacing")]
        public double axis_spacing_x
        {
            get => _axis_spacing_x;
            set
            {
                var old_val = _axis_spacing_x;
                _axis_spacing_x = value;

                if (old_val != value)
                    RaisePropertyChanged("axis_spacing_x");
            }
        }

        double _axis_spacing_y;
        [System.ComponentModel.Category("Axis")]
        [DisplayName("Y Spacing")]
        public double axis_spacing_y
        {
            get => _axis_spacing_y;
            set
            {
                var old_val = _axis_spacing_y;
                _axis_spacing_y = value;

                if (old_val != value)
                    RaisePropertyChanged("axis_spacing_y");
            }
        }

        double _axis_spacing_z;
        [System.ComponentModel.Category("Axis")]
        [DisplayName("Z Spacing")]
        public double axis_spacing_z
        {
            get => _axis_spacing_z;
            set
            {
                var old_val = _axis_spacing_z;
                _axis_spacing_z = value;

                if (old_val != value)
                    RaisePropertyChanged("axis_spacing_z");
            }
        }


        /// <summary>
        /// Writes the base fields first, then this class's fields. The three readers below depend
        /// on this exact sequence, so adding or reordering a field means changing all of them
        /// together.
        /// </summary>
        public override SerialHierarchicalObjectElement toSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
        {
            base.toSerialObject(shObject, shDoc);

            shObject.Write(_num_decimal_places);
            // .Value throws InvalidOperationException if this flag is null, so it must have been
            // set by init_vars, a reader or a property assignment first.
            shObject.Write(_is_custom_axis_spacing.Value);
            // The spacing point goes through the document's pointToBinary rather than shObject,
            // and is read back with the matching pointFromBinary.
            shDoc.pointToBinary(_custom_axis_spacing_val);

            // Each side flag also needs a non-null value here, for the same .Value reason.
            shObject.Write(_axis_style_top.Value);
            shObject.Write(_axis_style_back.Value);
            shObject.Write(_axis_style_right.Value);
            shObject.Write(_axis_style_bottom.Value);
            shObject.Write(_axis_style_front.Value);
            shObject.Write(_axis_style_left.Value);

            // axis spacing
            shObject.Write(_axis_spacing_x);
            shObject.Write(_axis_spacing_y);
            shObject.Write(_axis_spacing_z);

            return shObject;
        }

        /// <summary>
        /// Mirror of toSerialObject: after the base, it reads the Int32, the custom-spacing flag,
        /// the point, the six side flags in the written order and the three doubles.
        /// </summary>
        public override void fromSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
        {
            base.fromSerialObject(shObject, shDoc);

            _num_decimal_places = shObject.ReadInt32();
            _is_custom_axis_spacing = shObject.ReadBoolean();
            // Matches the document-level pointToBinary call made while writing.
            _custom_axis_spacing_val = shDoc.pointFromBinary();

            _axis_style_top = shObject.ReadBoolean();
            _axis_style_back = shObject.ReadBoolean();
            _axis_style_right = shObject.ReadBoolean();
            _axis_style_bottom = shObject.ReadBoolean();
            _axis_style_front = shObject.ReadBoolean();
            _axis_style_left = shObject.ReadBoolean();


            // axis spacing
            _axis_spacing_x = shObject.ReadDouble();
            _axis_spacing_y = shObject.ReadDouble();
            _axis_spacing_z = shObject.ReadDouble();
        }

        /// <summary>
        /// Older binary-stream path. The version is passed only to the base, and this class reads
        /// the same layout whatever the version.
        /// </summary>
        public override void fromSerialObject(BinaryReader reader, double version, Dictionary<string, object> idToObjectMap)
        {
            base.fromSerialObject(reader, version, idToObjectMap);
            _num_decimal_places = reader.ReadInt32();
            _is_custom_axis_spacing = reader.ReadBoolean();
            // The point is read straight from the stream here, not through a document object.
            _custom_axis_spacing_val = reader.pointFromBinary();

            _axis_style_top = reader.ReadBoolean();
            _axis_style_back = reader.ReadBoolean();
            _axis_style_right = reader.ReadBoolean();
            _axis_style_bottom = reader.ReadBoolean();
            _axis_style_front = reader.ReadBoolean();
            _axis_style_left = reader.ReadBoolean();


            // axis spacing
            _axis_spacing_x = reader.ReadDouble();
            _axis_spacing_y = reader.ReadDouble();
            _axis_spacing_z = reader.ReadDouble();
        }
    }
}
