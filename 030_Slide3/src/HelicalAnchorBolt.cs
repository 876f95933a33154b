/*
 * Holds the settings of a helical anchor bolt and moves them between the property editor, the XML
 * project file and unit systems. Each stored value sits in a private field behind a property whose
 * setter raises a change event, with the old and new value, only when the value actually differs.
 * copyFrom and the copy constructor duplicate another helical anchor. restoreDefaults fills in
 * metric defaults converted to the project units. toXML and fromXML write and read the same item
 * names, and ConvertToUnit rescales the dimensional values. buildGeneralTree and
 * GetPulloutStrippingTree choose which properties the editor shows, partly from the current
 * ShaftType and the two override flags.
 */
using LORRAVIA;
using LORRAVIA.Unit;
using Units = LORRAVIA.Units;
using System;
using System.ComponentModel;

namespace Slide3
{
    /// <summary>
    /// Class that defines the <seealso cref="HelicalAnchorBolt"/> bolt type
    /// </summary>
    public class HelicalAnchorBolt : Bolt, IPulloutStripping, IMaterialDependent, IDesignFactors, IFrictionAngle, IAdhesion
    {
        /// <summary>
        /// Backing fields for the properties below. fromXML writes most of them directly, so
        /// loading a file raises no change events for those values, while the public setters always
        /// compare against these fields first.
        /// </summary>
        private BoltForceOrientation _forceOrientation;
        private eHelicalShaftType _shaftType;
        /// <summary>
        /// Force value, converted with the other force values in ConvertToUnit and shown in the
        /// Tensile group of the general tree.
        /// </summary>
        private double _tensile_capacity;
        private double _head_assembly_capacity;
        /// <summary>
        /// Switches whether CompressionCapacity is listed in the general tree; the stored capacity
        /// stays as it is when this is off.
        /// </summary>
        private bool _useCompressionCapacity;
        private double _compressionCapacity;
        private bool _useShearCapacity;
        private double _shearCapacity;
        /// <summary>
        /// Only one of _shaftDiameter and _shaftWidth is shown at a time, chosen by _shaftType, but
        /// both are saved, loaded and unit-converted.
        /// </summary>
        private double _shaftDiameter;
        private double _shaftWidth;
        private double _helixSpacing;
        private double _helixDiameter;
        private bool _materialDependent;

        /// <summary>
        /// Helix count, unitless, so ConvertToUnit leaves it alone; restoreDefaults sets it to 3.
        /// </summary>
        private int _numberOfHelices;





        /// <summary>
        /// Default Constructor
        /// </summary>
        public HelicalAnchorBolt() : base()
        { }

        /// <summary>
        /// Copy Constructor
        /// </summary>
        /// <param name="other"></param>
        public HelicalAnchorBolt(Bolt other) : this()
        {
            // The parameterless constructor runs first, then copyFrom. If other is not a
            // HelicalAnchorBolt, the new object keeps whatever the base constructor left.
            copyFrom(other);
        }

        /// <summary>
        /// <seealso cref="Bolt.BoltType"/>
        /// </summary>
        public override BoltType BoltType
        {
            // Fixed for the class; toXML writes this same enum value as the BoltTypeName item.
            get { return BoltType.HELICAL_ANCHOR; }
        }






        /// <summary>
        /// Copies every helical anchor setting from temp, going through the public setters so each
        /// changed value raises its own change event.
        /// </summary>
        public override void copyFrom(Bolt temp)
        {
            // The type check makes a null temp or any other Bolt subclass a no-op: nothing at all
            // is copied in that case.
            if (temp != null && temp is HelicalAnchorBolt)
            {
                var Bolt = temp as HelicalAnchorBolt;

                // The enum settings are copied first, before the numeric values. The order has no
                // effect on the result because no setter here reads another property.
                ForceOrientation = Bolt.ForceOrientation;
                ShaftType = Bolt.ShaftType;

                TensileCapacity = Bolt.TensileCapacity;
                HeadAssemblyCapacity = Bolt.HeadAssemblyCapacity;
                UseShearCapacity = Bolt.UseShearCapacity;
                UseCompressionCapacity = Bolt.UseCompressionCapacity;

                ShearCapacity = Bolt.ShearCapacity;
                CompressionCapacity = Bolt.CompressionCapacity;

                ShaftDiameter = Bolt.ShaftDiameter;
                ShaftWidth = Bolt.ShaftWidth;
                HelixDiameter = Bolt.HelixDiameter;
                HelixSpacing = Bolt.HelixSpacing;
                // FrictionAngle and Adhesion are plain auto-properties, so copying them raises no
                // change event.
                FrictionAngle = Bolt.FrictionAngle;
                Adhesion = Bolt.Adhesion;

                MaterialDependent = Bolt.MaterialDependent;
                NumberOfHelices = Bolt.NumberOfHelices;

                // A new StatsDictionary is built from the source's map instead of assigning the
                // same reference to both bolts.
                this.propStatsMap = new StatsDictionary(Bolt.propStatsMap);
            }


        }
        /// <remarks>
        /// The base class local class doesn't define force orientation so store it for later
        /// </remarks>
        /// <seealso cref="Bolt.ForceOrientation"/>
        [DisplayName("Force Orientation")]
        [SearchableProperty(true, true)]
        [ResettingProperty]
        [ComboProperty(typeof(BoltForceOrientation))]
        [DisplayProperty("Force Orientation", "ForceOrientation")]
        public BoltForceOrientation ForceOrientation
        {
            // Marked as a resetting, combo-box property; the setter only notifies when the
            // orientation really changes.
            get { return _forceOrientation; }
            set
            {
                if (_forceOrientation != value)
                {
                    var old_value = _forceOrientation;
                    _forceOrientation = value;
                    RaisePropertyChanged("ForceOrientation", old_value, value);
                }
            }
        }


        /// <remarks>
        /// Store the <seealso cref="eHelicalShaftType"/> for the bolt
        /// </remarks>
        [DisplayName("Shaft Type")]
        [SearchableProperty(true, true)]
        [ResettingProperty]
        [ComboProperty(typeof(eHelicalShaftType))]
        [DisplayProperty("Shaft Type", "ShaftType")]
        public eHelicalShaftType ShaftType
        {
            // buildGeneralTree reads this value to decide whether ShaftDiameter or ShaftWidth is
            // listed.
            get { return _shaftType; }
            set
            {
                if (_shaftType != value)
                {
                    var old_value = _shaftType;
                    _shaftType = value;
                    RaisePropertyChanged("ShaftType", old_value, value);

                }
            }
        }


        /// <summary>
        /// User Defined Tensile Capacity
        /// TensileCapacity -- Not based on geotechnical properties
        /// </summary>
        [DisplayName("Tensile Capacity")]
        [StatisticalProperty]
        [DisplayProperty("Tensile Capacity", "[0,inf)", UnitType.FORCE, "TensileCapacity")]
        [SearchableProperty(true, true)]
        public double TensileCapacity
        {
            // The display attribute gives a range of [0,inf), but the setter itself accepts any
            // double, including negatives.
            get { return _tensile_capacity; }
            set
            {
                if (_tensile_capacity != value)
                {
                    var old_value = _tensile_capacity;
                    _tensile_capacity = value;
                    RaisePropertyChanged("TensileCapacity", old_value, value);
                }
            }
        }


        /// <summary>
        /// Hardware Tensile Strength
        /// </summary>
        [DisplayName("Head Assembly Capacity")]
        [StatisticalProperty]
        [DisplayProperty("Head Assembly Capacity", "[0,inf)", UnitType.FORCE, "HeadAssemblyCapacity")]
        [SearchableProperty(true, true)]
        public double HeadAssemblyCapacity
        {
            // Listed only in the pullout-stripping tree, under the "Head Assembly Capacity" group,
            // not in the general tree.
            get { return _head_assembly_capacity; }
            set
            {
                if (_head_assembly_capacity != value)
                {
                    var old_value = _head_assembly_capacity;
                    _head_assembly_capacity = value;
                    RaisePropertyChanged("HeadAssemblyCapacity", old_value, value);
                }
            }
        }


        /// <summary>
        /// Use User Defined Compression Capacity
        /// </summary>
        [DisplayProperty("Use Compression Capacity", "UseCompressionCapacity")]
        [ResettingProperty]
        public bool UseCompressionCapacity
        {
            // When true, buildGeneralTree adds CompressionCapacity and lets the "Shear and
            // Compression" group appear outside the dialog.
            get { return _useCompressionCapacity; }
            set
            {
                if (_useCompressionCapacity != value)
                {
                    var old_value = _useCompressionCapacity;
                    _useCompressionCapacity = value;
                    RaisePropertyChanged("UseCompressionCapacity", old_value, value);
                }
            }
        }


        /// <summary>
        /// Compression Capacity -- Not based on geotechnical properties
        /// </summary>
        [DisplayName("Compression Capacity")]
        [StatisticalProperty]
        [SearchableProperty(true, true)]
        [DisplayProperty("Compression Capacity", "[0,inf)", UnitType.FORCE, "CompressionCapacity")]
        public double CompressionCapacity
        {
            // Kept even while UseCompressionCapacity is false; restoreDefaults resets it to 0.
            get { return _compressionCapacity; }
            set
            {
                if (_compressionCapacity != value)
                {
                    var old_value = _compressionCapacity;
                    _compressionCapacity = value;
                    RaisePropertyChanged("CompressionCapacity", old_value, value);
                }
            }
        }


        /// <summary>
        /// Use User Defined Shear Capacity
        /// </summary>
        [DisplayProperty("Use Shear Capacity", "UseShearCapacity")]
        [ResettingProperty]
        public bool UseShearCapacity
        {
            // When true, buildGeneralTree adds ShearCapacity and lets the "Shear and Compression"
            // group appear outside the dialog.
            get { return _useShearCapacity; }
            set
            {
                if (_useShearCapacity != value)
                {
                    var old_value = _useShearCapacity;
                    _useShearCapacity = value;
                    RaisePropertyChanged("UseShearCapacity", old_value, value);
                }
            }
        }


        /// <summary>
        /// User Defined Shear Capacity
        /// Not based on geotechnical properties
        /// </summary>
        [DisplayName("Shear Capacity")]
        [StatisticalProperty]
        [SearchableProperty(true, true)]
        [DisplayProperty("Shear Capacity", "[0,inf)", UnitType.FORCE, "ShearCapacity")]
        public double ShearCapacity
        {
            // Kept even while UseShearCapacity is false; restoreDefaults resets it to 0.
            get { return _shearCapacity; }
            set
            {
                if (_shearCapacity != value)
                {
                    var old_value = _shearCapacity;
                    _shearCapacity = value;
                    RaisePropertyChanged("ShearCapacity", old_value, value);
                }
            }
        }


        /// <summary>
        /// Shaft Diameter if this is a round shaft
        /// </summary>
        [DisplayName("Shaft Diameter")]
        [StatisticalProperty]
        [SearchableProperty(true, true)]
        [DisplayProperty("Shaft Diameter", "[0,inf)", UnitType.LENGTH, "ShaftDiameter")]
        public double ShaftDiameter
        {
            // Shown in the Tensile group only while ShaftType is SHAFT_TYPE_ROUND.
            get { return _shaftDiameter; }
            set
            {
                if (_shaftDiameter != value)
                {
                    var old_value = _shaftDiameter;
                    _shaftDiameter = value;
                    RaisePropertyChanged("ShaftDiameter", old_value, value);
                }
            }
        }


        /// <summary>
        /// Shaft width if this is a square shaft
        /// </summary>
        [DisplayName("Shaft Width")]
        [StatisticalProperty]
        [SearchableProperty(true, true)]
        [DisplayProperty("Shaft Width", "[0,inf)", UnitType.LENGTH, "ShaftWidth")]
        public double ShaftWidth
        {
            // Shown in the Tensile group for every ShaftType other than SHAFT_TYPE_ROUND.
            get { return _shaftWidth; }
            set
            {
                if (_shaftWidth != value)
                {
                    var old_value = _shaftWidth;
                    _shaftWidth = value;
                    RaisePropertyChanged("ShaftWidth", old_value, value);
                }
            }
        }


        /// <summary>
        /// Spacing of the Helices 
        /// </summary>
        [DisplayName("Helix Spacing")]
        [StatisticalProperty]
        [SearchableProperty(true, true)]
        [DisplayProperty("Helix Spacing", "[0,inf)", UnitType.LENGTH, "HelixSpacing")]
        public double HelixSpacing
        {
            // Length value, listed in the pullout-stripping tree under "Helix Parameters" together
            // with the helix count and diameter.
            get { return _helixSpacing; }
            set
            {
                if (_helixSpacing != value)
                {
                    var old_value = _helixSpacing;
                    _helixSpacing = value;
                    RaisePropertyChanged("HelixSpacing", old_value, value);
                }
            }
        }


        /// <summary>
        /// Helix Diameter
        /// </summary>
        [DisplayName("Average Helix Diameter")]
        [StatisticalProperty]
        [SearchableProperty(true, true)]
        [DisplayProperty("Average Helix Diameter", "[0,inf)", UnitType.LENGTH, "HelixDiameter")]
        public double HelixDiameter
        {
            // Displayed under the label "Average Helix Diameter" and converted as a length in
            // ConvertToUnit.
            get { return _helixDiameter; }
            set
            {
                if (_helixDiameter != value)
                {
                    var old_value = _helixDiameter;
                    _helixDiameter = value;
                    RaisePropertyChanged("HelixDiameter", old_value, value);
                }
            }
        }


        /// <summary>
        /// Resetting flag opened as a sub-dialog. It is listed in the pullout-stripping tree under
        /// "Shear Strength" and is saved, loaded and copied with the other settings.
        /// </summary>
        [DisplayName("Material Dependent")]
        [SubDialogProperty]
        [ResettingProperty]
        [DisplayProperty("Material Dependent", "MaterialDependent")]
        public bool MaterialDependent
        {
            get { return _materialDependent; }
            set
            {
                if (_materialDependent != value)
                {
                    var old_value = _materialDependent;
                    _materialDependent = value;
                    RaisePropertyChanged("MaterialDependent", old_value, value);
                }
            }
        }


        /// <summary>
        /// Number of Helices
        /// </summary>
        [DisplayName("Number of Helices")]
        [DisplayProperty("Number of Helices", "[0,inf)", UnitType.UNITLESS, "NumberOfHelices")]
        public int NumberOfHelices
        {
            // Unlike most numeric settings here, this one has no statistical or searchable
            // attribute.
            get { return _numberOfHelices; }
            set
            {
                if (_numberOfHelices != value)
                {
                    var old_value = _numberOfHelices;
                    _numberOfHelices = value;
                    RaisePropertyChanged("NumberOfHelices", old_value, value);
                }
            }
        }


        /// <summary>
        /// Adhesion
        /// </summary>
        public double Adhesion { get; set; }

        /// <summary>
        /// Friction Angle
        /// </summary>
        public double FrictionAngle { get; set; }


        /// <summary>
        /// <seealso cref="Bolt.clone"/>
        /// </summary>
        /// <returns></returns>
        public override Bolt clone()
        {
            // Goes through the copy constructor, so the clone gets its values from copyFrom,
            // including a new stats dictionary built from this one's.
            return new HelicalAnchorBolt(this);
        }

        /// <summary>
        /// <seealso cref="Bolt.restoreDefaults(Units)"/>
        /// </summary>
        /// <param name="units"></param>
        public override void restoreDefaults(Units units)
        {
            // Every assignment below goes through a property setter, so each value that changes
            // raises its change event; the two auto-properties raise none.
            ForceOrientation = BoltForceOrientation.PARALLEL;
            ShaftType = eHelicalShaftType.SHAFT_TYPE_ROUND;

            // The defaults are given in metric units (MPa, MN, m) and converted into the project's
            // units to 4 decimals, as for the other bolt types.
            Adhesion = units.convert_pressure(0.005, 4);
            // Set as a plain number, with no unit conversion, unlike Adhesion just above.
            FrictionAngle = 40.0;

            // For example, 0.1 MN is converted into the project force unit and rounded to 4
            // decimals; both tensile and head assembly capacities start at that value.
            TensileCapacity = units.convert_force(0.1, 4);
            HeadAssemblyCapacity = units.convert_force(0.1, 4);

            // Chained assignment: CompressionCapacity is set to 0.0 first, and the same value is
            // then assigned to ShearCapacity.
            ShearCapacity = CompressionCapacity = 0.0;
            UseShearCapacity = UseCompressionCapacity = false;


            // Both shaft sizes get the same converted 0.1 m, so the value that is shown is the
            // same whichever ShaftType is later chosen.
            ShaftDiameter = ShaftWidth = units.convert_length(0.1, 4);

            // Helix spacing starts at 0.75 m and helix diameter at 0.25 m, each converted to the
            // project length unit and rounded to 4 decimals.
            HelixSpacing = units.convert_length(.75, 4);
            HelixDiameter = units.convert_length(.25, 4);

            MaterialDependent = false;

            NumberOfHelices = 3;

            // Both common-type labels are cleared to empty strings on reset.
            CommonType = string.Empty;
            ShortCommonType = string.Empty;
        }





        /// <summary>
        /// <seealso cref="Bolt.toXML(XObjectElement, XDocumentWithMetadata)"/>
        /// </summary>
        /// <param name="xBoltData"></param>
        /// <param name="xDoc"></param>
        /// <returns></returns>
        public override XObjectElement toXML(XObjectElement xBoltData, XDocumentWithMetadata xDoc)
        {
            // Enums are written by their file labels rather than by their numeric values, and
            // fromXML maps them back through the same converter.
            xBoltData.Item("BoltTypeName", EnumViewConverter.GetEnumFileLabel(BoltType.HELICAL_ANCHOR));
            xBoltData.Item("ForceOrientation", EnumViewConverter.GetEnumFileLabel(_forceOrientation));
            xBoltData.Item("ShaftType", EnumViewConverter.GetEnumFileLabel(_shaftType));

            // Numeric and boolean values are written from the backing fields under the same item
            // names that fromXML reads.
            xBoltData.Item("TensileCapacity", _tensile_capacity);
            xBoltData.Item("HeadAssemblyCapacity", _head_assembly_capacity);
            xBoltData.Item("UseShearCapacity", _useShearCapacity);
            xBoltData.Item("UseCompressionCapacity", _useCompressionCapacity);

            xBoltData.Item("ShearCapacity", _shearCapacity);
            xBoltData.Item("CompressionCapacity", _compressionCapacity);

            xBoltData.Item("ShaftWidth", _shaftWidth);
            xBoltData.Item("ShaftDiameter", _shaftDiameter);
            xBoltData.Item("HelixSpacing", _helixSpacing);
            xBoltData.Item("HelixDiameter", _helixDiameter);

            xBoltData.Item("MaterialDependent", _materialDependent);
            xBoltData.Item("NumberOfHelices", _numberOfHelices);

            // The auto-properties are written last, followed by the statistics map.
            xBoltData.Item("FrictionAngle", FrictionAngle);
            xBoltData.Item("Adhesion", Adhesion);

            // The statistics map is nested as its own "boltTypeStatsMap" element with the
            // "boltTypeData" tag, which fromXML looks up under the same names.
            xBoltData.Add(this.propStatsMap.toXML(new XObjectElement("boltTypeStatsMap", this.propStatsMap.GetType()), xDoc, "boltTypeData"));

            // Returns the element it was given, now filled, so the caller can keep adding to it.
            return xBoltData;
        }

        /// <summary>
        /// <seealso cref="Bolt.fromXML(XObjectElement, XDocumentWithMetadata)"/>
        /// </summary>
        /// <param name="xBoltData"></param>
        /// <param name="xDoc"></param>
        public override void fromXML(XObjectElement xBoltData, XDocumentWithMetadata xDoc)
        {
            // The current label of PARALLEL is passed as the default label, so a file without
            // ForceOrientation loads as PARALLEL.
            var enumset = BoltForceOrientation.PARALLEL;
            string filelabel = xBoltData.Item("ForceOrientation", EnumViewConverter.GetEnumFileLabel(enumset));
            ForceOrientation = (BoltForceOrientation)EnumViewConverter.GetEnumValueFromFileLabel(typeof(BoltForceOrientation), filelabel);

            // Same pattern as for the orientation: a missing ShaftType loads as SHAFT_TYPE_ROUND.
            // Both enums go through their setters and may raise change events.
            var enumsettype = eHelicalShaftType.SHAFT_TYPE_ROUND;
            filelabel = xBoltData.Item("ShaftType", EnumViewConverter.GetEnumFileLabel(enumsettype));
            ShaftType = (eHelicalShaftType)EnumViewConverter.GetEnumValueFromFileLabel(typeof(eHelicalShaftType), filelabel);

            // From here on, each read passes the field's current value as the second argument and
            // assigns the result straight to the field, with no change event raised.
            _tensile_capacity = xBoltData.Item("TensileCapacity", _tensile_capacity);
            _head_assembly_capacity = xBoltData.Item("HeadAssemblyCapacity", _head_assembly_capacity);
            _useShearCapacity = xBoltData.Item("UseShearCapacity", _useShearCapacity);
            _useCompressionCapacity = xBoltData.Item("UseCompressionCapacity", _useCompressionCapacity);

            _shearCapacity = xBoltData.Item("ShearCapacity", _shearCapacity);
            _compressionCapacity = xBoltData.Item("CompressionCapacity", _compressionCapacity);

            _shaftWidth = xBoltData.Item("ShaftWidth", _shaftWidth);
            _shaftDiameter = xBoltData.Item("ShaftDiameter", _shaftDiameter);
            _helixSpacing = xBoltData.Item("HelixSpacing", _helixSpacing);
            _helixDiameter = xBoltData.Item("HelixDiameter", _helixDiameter);

            _materialDependent = xBoltData.Item("MaterialDependent", _materialDependent);
            _numberOfHelices = xBoltData.Item("NumberOfHelices", _numberOfHelices);

            // The auto-properties take the same form, using their current values as the second
            // argument.
            FrictionAngle = xBoltData.Item("FrictionAngle", FrictionAngle);
            Adhesion = xBoltData.Item("Adhesion", Adhesion);

            // The statistics map is read only when its element exists; otherwise the current map
            // is left untouched.
            var statMapNode = xBoltData.ObjectElement("boltTypeStatsMap");
            if (statMapNode != null)
            {
                this.propStatsMap.fromXML(statMapNode, xDoc, "boltTypeData");
            }
        }

        /// <summary>
        /// <seealso cref="Bolt.ConvertToUnit(Units, Units)"/>
        /// </summary>
        /// <param name="oldUnit"></param>
        /// <param name="newUnit"></param>
        public override void ConvertToUnit(Units oldUnit, Units newUnit)
        {
            // The base conversion runs first, and then this class rescales its own force, length
            // and pressure values.
            base.ConvertToUnit(oldUnit, newUnit);

            // Each value is read from its field and written back through its setter, so a value
            // the conversion changes raises a change event.
            TensileCapacity = Units.SpecialConversions(_tensile_capacity, oldUnit, newUnit, UnitType.FORCE);
            HeadAssemblyCapacity = Units.SpecialConversions(_head_assembly_capacity, oldUnit, newUnit, UnitType.FORCE);

            ShearCapacity = Units.SpecialConversions(_shearCapacity, oldUnit, newUnit, UnitType.FORCE);
            CompressionCapacity = Units.SpecialConversions(_compressionCapacity, oldUnit, newUnit, UnitType.FORCE);

            // Both shaft sizes are converted whatever the current ShaftType, keeping the hidden
            // one consistent as well.
            ShaftWidth = Units.SpecialConversions(_shaftWidth, oldUnit, newUnit, UnitType.LENGTH);
            ShaftDiameter = Units.SpecialConversions(_shaftDiameter, oldUnit, newUnit, UnitType.LENGTH);
            HelixSpacing = Units.SpecialConversions(_helixSpacing, oldUnit, newUnit, UnitType.LENGTH);
            HelixDiameter = Units.SpecialConversions(_helixDiameter, oldUnit, newUnit, UnitType.LENGTH);

            // Adhesion is converted as a pressure. FrictionAngle and NumberOfHelices are left
            // unchanged because they have no force, length or pressure unit.
            Adhesion = Units.SpecialConversions(Adhesion, oldUnit, newUnit, UnitType.PRESSURE);
        }



        /// <summary>
        ///  <seealso cref="Bolt.buildGeneralTree(IStagedProject, bool)"/>
        /// </summary>
        /// <param name="proj"></param>
        /// <param name="active"></param>
        /// <returns></returns>
        public override RFCPropertyTree buildGeneralTree(IStagedProject proj, bool active)
        {
            // Builds on the base tree and then appends this class's groups after the base nodes.
            RFCPropertyTree T = base.buildGeneralTree(proj, active);

            T.AddNodeToRoot("ForceOrientation");

            // AddNodeToRoot returns the group index, which is then used to attach the child
            // properties.
            int tensile = T.AddNodeToRoot("Tensile");
            T.AddNodeAsChild(tensile, "TensileCapacity");

            T.AddNodeAsChild(tensile, "ShaftType");

            // Only one shaft size is listed. SHAFT_TYPE_ROUND gives ShaftDiameter, and every other
            // shaft type gives ShaftWidth.
            if (ShaftType == eHelicalShaftType.SHAFT_TYPE_ROUND)
                T.AddNodeAsChild(tensile, "ShaftDiameter");
            else
                T.AddNodeAsChild(tensile, "ShaftWidth");

            // If either override is on, the group appears in every view. Otherwise it is kept to
            // the dialog, where the overrides are switched on.
            var ShearComp = T.AddNodeToRoot("Shear and Compression", (UseShearCapacity || UseCompressionCapacity) ? new RFCPropertyFilter(eRFCPropertyTreeFilters.NONE) :
                 new RFCPropertyNotFilter(eRFCPropertyTreeFilters.DIALOG));

            // Each Use flag is always listed; its capacity value is added right after it only
            // while that flag is true.
            T.AddNodeAsChild(ShearComp, "UseShearCapacity");
            if (UseShearCapacity)
                T.AddNodeAsChild(ShearComp, "ShearCapacity");

            T.AddNodeAsChild(ShearComp, "UseCompressionCapacity");
            if (UseCompressionCapacity)
                T.AddNodeAsChild(ShearComp, "CompressionCapacity");

            return T;
        }

        /// <summary>
        /// <seealso cref="IDesignFactors.GetDesignFactorTree"/>
        /// </summary>
        /// <returns></returns>
        public RFCPropertyTree GetDesignFactorTree()
        {
            // Returns a tree bound to this bolt with no nodes added here.
            return new RFCPropertyTree(this);
        }

        /// <summary>
        /// <seealso cref="IPulloutStripping.GetPulloutStrippingTree"/>
        /// </summary>
        /// <returns></returns>
        public RFCPropertyTree GetPulloutStrippingTree()
        {
            // Builds a separate tree holding only the head assembly, shear strength and helix
            // settings; none of them is in buildGeneralTree.
            var T = new RFCPropertyTree(this);

            int node = T.AddNodeToRoot("Head Assembly Capacity");
            T.AddNodeAsChild(node, "HeadAssemblyCapacity");

            // The "Shear Strength" group holds only the MaterialDependent flag.
            node = T.AddNodeToRoot("Shear Strength");
            T.AddNodeAsChild(node, "MaterialDependent");

            // The helix count, diameter and spacing are listed together in that order, under one
            // group.
            node = T.AddNodeToRoot("Helix Parameters");
            T.AddNodeAsChild(node, "NumberOfHelices");
            T.AddNodeAsChild(node, "HelixDiameter");
            T.AddNodeAsChild(node, "HelixSpacing");

            return T;
        }
    }
}
