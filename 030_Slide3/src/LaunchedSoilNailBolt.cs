/*
 * Holds the input parameters of a launched soil nail bolt: a resistance type, a bond strength, the
 * outer tube's two diameters and yield stress, and the inner bar's diameter and yield stress. Each
 * public property wraps a private field and raises a change event with old and new values only
 * when the value actually differs. Copying, cloning, default values, XML save and load, and unit
 * conversion all funnel through these same seven values plus the inherited statistics map
 * propStatsMap. The resistance tree groups the properties under "Outer Tube" and "Inner Bar" nodes
 * for display, and buildTree appends it to the base bolt tree.
 */
using LORRAVIA;
using LORRAVIA.Unit;
using Units = LORRAVIA.Units;
using System;
using System.ComponentModel;

namespace Slide3
{
    /// <summary>
    /// Implements both IResistance and IDesignFactors, but only the resistance side contributes
    /// property nodes; the design factor tree is returned empty.
    /// </summary>
    public class LaunchedSoilNailBolt : Bolt, IResistance, IDesignFactors
    {
        /// <summary>
        /// Backing fields are normally changed only through the property setters, so change events
        /// fire; fromXML is the one place that writes most of them directly.
        /// </summary>
        private eLaunchedSoilNailResistanceType _resistanceType;
        private double _bondStrength;
        private double _outerTubeOutsideDiameter;
        private double _outerTubeInsideDiameter;
        private double _innerBarDiameter;
        private double _outerTubeYieldStress;
        private double _innerBarYieldStress;
        public LaunchedSoilNailBolt() { }
        /// <summary>
        /// If other is null or a different bolt type, copyFrom does nothing and the new object
        /// keeps zero values and the enum's default, not the values restoreDefaults would give.
        /// </summary>
        public LaunchedSoilNailBolt(Bolt other)
        {
            copyFrom(other);
        }

        public override BoltType BoltType => BoltType.LAUNCHED_SOIL_NAIL;

        /// <summary>
        /// The copy happens only when temp is a LaunchedSoilNailBolt; any other bolt type is
        /// silently ignored and leaves this object unchanged.
        /// </summary>
        public override void copyFrom(Bolt temp)
        {
            if (temp != null && temp is LaunchedSoilNailBolt)
            {
                LaunchedSoilNailBolt other = temp as LaunchedSoilNailBolt;
                // Assignments go through the setters, so every field that differs from the source
                // raises its own change event during the copy.
                ResistanceType = other.ResistanceType;
                BondStrength = other.BondStrength;
                OuterTubeOutsideDiameter = other.OuterTubeOutsideDiameter;
                OuterTubeInsideDiameter = other.OuterTubeInsideDiameter;
                OuterTubeYieldStress = other.OuterTubeYieldStress;
                InnerBarDiameter = other.InnerBarDiameter;
                InnerBarYieldStress = other.InnerBarYieldStress;

                // A new StatsDictionary is built from the source's map instead of sharing the
                // reference, so later statistical edits on either bolt stay separate.
                propStatsMap = new StatsDictionary(other.propStatsMap);
            }
        }

        [DisplayName("Resistance Type")]
        [ComboProperty(typeof(eLaunchedSoilNailResistanceType))]
        [SearchableProperty(true, true)]
        [ResettingProperty]
        [DisplayProperty(propertyName: "Resistance Type", propertyID: "ResistanceType")]
        public eLaunchedSoilNailResistanceType ResistanceType
        {
            get { return _resistanceType; }
            set
            {
                // Setting the same value again is a no-op with no event, which keeps copyFrom and
                // ConvertToUnit from raising events for values that did not change.
                if (_resistanceType != value)
                {
                    eLaunchedSoilNailResistanceType oldValue = _resistanceType;
                    _resistanceType = value;
                    // The event name here is the property name, like the other setters.
                    RaisePropertyChanged("ResistanceType", oldValue, value);
                }
            }
        }

        /// <summary>
        /// The range string "[0,inf)" allows zero bond strength; the setter itself performs no
        /// range check, so limits rely on whatever reads the DisplayProperty metadata.
        /// </summary>
        [DisplayName("Bond Strength")]
        [StatisticalProperty]
        [DisplayProperty(propertyName: "Bond Strength", propertyRangeString: "[0,inf)", propertyUnit: UnitType.PRESSURE, propertyID: "BondStrength")]
        [SearchableProperty(true, true)]
        public double BondStrength
        {
            get { return _bondStrength; }
            set
            {
                if (_bondStrength != value)
                {
                    double oldValue = _bondStrength;
                    _bondStrength = value;
                    RaisePropertyChanged("BondStrength", oldValue, value);
                }
            }
        }

        /// <summary>
        /// Diameters declare "(0,inf)", excluding zero, unlike the stress and strength ranges,
        /// which allow zero; again the setter does not enforce it.
        /// </summary>
        [DisplayName("Outer Tube Outside Diameter")]
        [StatisticalProperty]
        [DisplayProperty(propertyName: "Outer Tube Outside Diameter", propertyRangeString: "(0,inf)", propertyUnit: UnitType.LENGTH, propertyID: "OuterTubeOutsideDiameter")]
        [SearchableProperty(true, true)]
        public double OuterTubeOutsideDiameter
        {
            get { return _outerTubeOutsideDiameter; }
            set
            {
                if (_outerTubeOutsideDiameter != value)
                {
                    double oldValue = _outerTubeOutsideDiameter;
                    _outerTubeOutsideDiameter = value;
                    RaisePropertyChanged("OuterTubeOutsideDiameter", oldValue, value);
                }
            }
        }

        [DisplayName("Outer Tube Inside Diameter")]
        [StatisticalProperty]
        [DisplayProperty(propertyName: "Outer Tube Inside Diameter", propertyRangeString: "(0,inf)", propertyUnit: UnitType.LENGTH, propertyID: "OuterTubeInsideDiameter")]
        [SearchableProperty(true, true)]
        public double OuterTubeInsideDiameter
        {
            get { return _outerTubeInsideDiameter; }
            set
            {
                if (_outerTubeInsideDiameter != value)
                {
                    double oldValue = _outerTubeInsideDiameter;
                    _outerTubeInsideDiameter = value;
                    RaisePropertyChanged("OuterTubeInsideDiameter", oldValue, value);
                }
            }
        }
        [DisplayName("Inner Bar Diameter")]
        [StatisticalProperty]
        [DisplayProperty(propertyName: "Inner Bar Diameter", propertyRangeString: "(0,inf)", propertyUnit: UnitType.LENGTH, propertyID: "InnerBarDiameter")]
        [SearchableProperty(true, true)]
        public double InnerBarDiameter
        {
            get { return _innerBarDiameter; }
            set
            {
                if (_innerBarDiameter != value)
                {
                    double oldValue = _innerBarDiameter;
                    _innerBarDiameter = value;
                    RaisePropertyChanged("InnerBarDiameter", oldValue, value);
                }
            }
        }
        /// <summary>
        /// Unlike the properties above, the yield stresses carry no DisplayName attribute, only the
        /// DisplayProperty name.
        /// </summary>
        [DisplayProperty(propertyName: "Outer Tube Yield Stress", propertyRangeString: "[0,inf)", propertyUnit: UnitType.PRESSURE, propertyID: "OuterTubeYieldStress")]
        [SearchableProperty(true, true)]
        [StatisticalProperty]
        public double OuterTubeYieldStress
        {
            get { return _outerTubeYieldStress; }
            set
            {
                if (_outerTubeYieldStress != value)
                {
                    double oldValue = _outerTubeYieldStress;
                    _outerTubeYieldStress = value;
                    RaisePropertyChanged("OuterTubeYieldStress", oldValue, value);
                }
            }
        }

        [DisplayProperty(propertyName: "Inner Bar Yield Stress", propertyRangeString: "[0,inf)", propertyUnit: UnitType.PRESSURE, propertyID: "InnerBarYieldStress")]
        [SearchableProperty(true, true)]
        [StatisticalProperty]
        public double InnerBarYieldStress 
        {
            get { return _innerBarYieldStress; }
            set
            {
                if (_innerBarYieldStress != value)
                {
                    double oldValue = _innerBarYieldStress;
                    _innerBarYieldStress = value;
                    RaisePropertyChanged("InnerBarYieldStress", oldValue, value);
                }
            }
        }

        /// <summary>
        /// Cloning reuses the copy constructor, so the clone gets its own statistics map through
        /// copyFrom.
        /// </summary>
        public override Bolt clone()
        {
            return new LaunchedSoilNailBolt(this);
        }

        /// <summary>
        /// Every dimensional default is given as a number converted by the units object with the
        /// same second argument, so the stored value is already in the project's current units; for
        /// example 0.04 and 0.03 for the outer tube diameters keep the inside smaller than the
        /// outside, and the inner bar's 0.02 is smaller still.
        /// </summary>
        public override void restoreDefaults(Units units)
        {
            ResistanceType = eLaunchedSoilNailResistanceType.TENSILE_SHEAR;
            BondStrength = units.convert_pressure(0.05, 4);
            OuterTubeOutsideDiameter = units.convert_length(0.04, 4);
            OuterTubeInsideDiameter = units.convert_length(0.03, 4);
            InnerBarDiameter = units.convert_length(0.02, 4);
            OuterTubeYieldStress = units.convert_pressure(200.0, 4);
            InnerBarYieldStress = units.convert_pressure(500.0, 4);
            // Both common type labels are cleared, so a reset bolt no longer reports a named
            // common type.
            CommonType = string.Empty;
            ShortCommonType = string.Empty;
        }

        #region Persistence

        /// <summary>
        /// Enums are written as file labels rather than numeric values, and the bolt type label is
        /// written as a constant rather than read from the BoltType property.
        /// </summary>
        public override XObjectElement toXML(XObjectElement xBoltData, XDocumentWithMetadata xDoc)
        {
            xBoltData.Item("BoltTypeName", EnumViewConverter.GetEnumFileLabel(BoltType.LAUNCHED_SOIL_NAIL));
            xBoltData.Item("ResistanceType", EnumViewConverter.GetEnumFileLabel(_resistanceType));
            xBoltData.Item("BondStrength", _bondStrength);
            xBoltData.Item("OuterTubeOutsideDiameter", _outerTubeOutsideDiameter);
            xBoltData.Item("OuterTubeInsideDiameter", _outerTubeInsideDiameter);
            xBoltData.Item("OuterTubeYieldStress", _outerTubeYieldStress);
            xBoltData.Item("InnerBarDiameter", _innerBarDiameter);
            xBoltData.Item("InnerBarYieldStress", _innerBarYieldStress);
            // The statistics map goes in as a child element named "boltTypeStatsMap" with the
            // "boltTypeData" tag; fromXML looks up the same element name and tag, so both must
            // change together.
            xBoltData.Add(propStatsMap.toXML(new XObjectElement("boltTypeStatsMap", propStatsMap.GetType()), xDoc, "boltTypeData"));
            return xBoltData;
        }

        /// <summary>
        /// Each Item read passes the current value as its second argument, so loading onto an
        /// object reached through restoreDefaults differs from loading onto a freshly constructed
        /// one when that argument is used. BoltTypeName is not read here.
        /// </summary>
        public override void fromXML(XObjectElement xBoltData, XDocumentWithMetadata xDoc)
        {
            string labelResistanceType = xBoltData.Item("ResistanceType", EnumViewConverter.GetEnumFileLabel(_resistanceType));
            // The resistance type is set through its property and raises a change event, while the
            // numeric values below are written straight to their fields and raise none.
            ResistanceType = (eLaunchedSoilNailResistanceType)EnumViewConverter.GetEnumValueFromFileLabel(typeof(eLaunchedSoilNailResistanceType), labelResistanceType);
            _bondStrength = xBoltData.Item("BondStrength", _bondStrength);
            _outerTubeOutsideDiameter = xBoltData.Item("OuterTubeOutsideDiameter", _outerTubeOutsideDiameter);
            _outerTubeInsideDiameter = xBoltData.Item("OuterTubeInsideDiameter", _outerTubeInsideDiameter);
            _outerTubeYieldStress = xBoltData.Item("OuterTubeYieldStress", _outerTubeYieldStress);
            _innerBarDiameter = xBoltData.Item("InnerBarDiameter", _innerBarDiameter);
            _innerBarYieldStress = xBoltData.Item("InnerBarYieldStress", _innerBarYieldStress);
            XObjectElement boltTypeStatsMap = xBoltData.ObjectElement("boltTypeStatsMap");
            // When the file has no statistics element, the existing propStatsMap is left as it was
            // rather than cleared.
            if (boltTypeStatsMap != null)
            {
                propStatsMap.fromXML(boltTypeStatsMap, xDoc, "boltTypeData");
            }
        }

        #endregion Persistence

        #region Unit Conversions

        /// <summary>
        /// Base conversion runs first, then each length and pressure value is converted by its own
        /// unit type through the setters; ResistanceType has no unit and is left alone.
        /// </summary>
        public override void ConvertToUnit(Units oldUnit, Units newUnit)
        {
            base.ConvertToUnit(oldUnit, newUnit);

            BondStrength = Units.SpecialConversions(_bondStrength, oldUnit, newUnit, UnitType.PRESSURE);
            OuterTubeOutsideDiameter = Units.SpecialConversions(_outerTubeOutsideDiameter, oldUnit, newUnit, UnitType.LENGTH);
            OuterTubeInsideDiameter = Units.SpecialConversions(_outerTubeInsideDiameter, oldUnit, newUnit, UnitType.LENGTH);
            InnerBarDiameter = Units.SpecialConversions(_innerBarDiameter, oldUnit, newUnit, UnitType.LENGTH);
            OuterTubeYieldStress = Units.SpecialConversions(_outerTubeYieldStress, oldUnit, newUnit, UnitType.PRESSURE);
            InnerBarYieldStress = Units.SpecialConversions(_innerBarYieldStress, oldUnit, newUnit, UnitType.PRESSURE);
        }

        #endregion Unit Conversions

        #region IResistance
        /// <summary>
        /// Starts from the base bolt tree and appends the resistance subtree as one child of its
        /// root.
        /// </summary>
        public override RFCPropertyTree buildTree(IStagedProject proj)
        {
            RFCPropertyTree pt = base.buildTree(proj);
            pt.AddSubTreeToRoot(GetResistanceTree());
            return pt;
        }

        #endregion IResistance

        #region IDesignFactors

        /// <summary>
        /// Returns a tree bound to this bolt with no nodes, so there are no design factor
        /// properties to show.
        /// </summary>
        public RFCPropertyTree GetDesignFactorTree()
        {
            return new RFCPropertyTree(this);
        }

        #endregion IDesignFactors

        #region IResistance

        public RFCPropertyTree GetResistanceTree()
        {
            // Node names come from nameof, so they always match the property names that the
            // DisplayProperty propertyID values also use.
            RFCPropertyTree pt = new RFCPropertyTree(this);
            pt.AddNodeToRoot(nameof(ResistanceType));
            pt.AddNodeToRoot(nameof(BondStrength));
            // "Outer Tube" is a plain grouping label, not a property; its returned index is the
            // parent for the three outer tube properties below.
            int innerNode = pt.AddNodeToRoot("Outer Tube");
            pt.AddNodeAsChild(innerNode, nameof(OuterTubeOutsideDiameter));
            pt.AddNodeAsChild(innerNode, nameof(OuterTubeInsideDiameter));
            pt.AddNodeAsChild(innerNode, nameof(OuterTubeYieldStress));
            // The index variable is reused for the second group, so the inner bar properties
            // attach under "Inner Bar" and not under "Outer Tube".
            innerNode = pt.AddNodeToRoot("Inner Bar");
            pt.AddNodeAsChild(innerNode, nameof(InnerBarDiameter));
            pt.AddNodeAsChild(innerNode, nameof(InnerBarYieldStress));

            return pt;
        }

        #endregion IResistance
    }
}
