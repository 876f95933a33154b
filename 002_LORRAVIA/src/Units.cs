/*
 * Holds a project's unit settings (unit system, time unit, permeability units and axis
 * orientation) and turns them into unit label strings and numeric conversions. Numbers are kept in
 * the metric MPa base (metres, MN, MPa, kg, kJ, m/s). The convert_* methods scale them into
 * whichever of the six systems Unit_System selects, most by delegating to mi_1_convert or
 * mm2_mi5_convert, while the convert_to_* methods go the other way. Label methods build compound
 * labels from length, force, time and pressure, joined by "/" or a power digit. Static helpers
 * convert between two Units instances by dividing their factors for one base unit. Settings go to
 * and from XML by enum file label.
 */
using System;

namespace LORRAVIA
{
    /// <summary>
    /// A DefaultsContainer whose state is five enum settings plus ForHTML. Every label and
    /// conversion method reads those settings at call time, so changing Unit_System at once changes
    /// what all later calls return.
    /// </summary>
    public class Units : DefaultsContainer
    {
        #region Enumerations

        /// <summary>
        /// Selects how a label method answers. SHORT and LONG pick abbreviated or spelled-out text
        /// where a method tells them apart. EXPANDED gives its own text only in force and pressure;
        /// elsewhere it shares a branch with SHORT or LONG. NAME returns the quantity's English
        /// name, such as "Length", instead of a unit.
        /// </summary>
        public enum LabelLength : int
        {
            SHORT,
            LONG,
            EXPANDED,
            NAME
        };

        /// <summary>
        /// Axis naming choice that is stored, copied and persisted with the other settings; none of
        /// the label or conversion methods here reads it.
        /// </summary>
        public enum UnitOrientation : int
        {
            [DescriptionWithFileLabel("Cartesian x,y,z", "Cartesian")]
            LORRAVIA_UNIT_ORIENTATION_CARTESIAN,
            [DescriptionWithFileLabel("Compass North, East, Up", "Compass")]
            LORRAVIA_UNIT_ORIENTATION_COMPASS
        };

        /// <summary>
        /// Eighteen choices: metres, then centimetres, then millimetres, each over six time spans.
        /// permeability() and convert_permeability read this choice only while IsMetric is true. It
        /// is persisted by its file label through EnumViewConverter rather than by its ordinal.
        /// </summary>
        public enum PermeabilityUnitsMetric : int
        {
            [DescriptionWithFileLabel("Meters/second", "MetersSecond")]
            METER_SECONDS,
            [DescriptionWithFileLabel("Meters/minute", "MetersMinute")]
            METER_MINUTES,
            [DescriptionWithFileLabel("Meters/hour", "MetersHour")]
            METER_HOURS,
            [DescriptionWithFileLabel("Meters/day", "MetersDay")]
            METER_DAYS,
            [DescriptionWithFileLabel("Meters/month", "MetersMonth")]
            METER_MONTHS,
            [DescriptionWithFileLabel("Meters/year", "MetersYear")]
            METER_YEARS,

            [DescriptionWithFileLabel("Centimeters/second", "CentimetersSecond")]
            CENTIMETER_SECONDS,
            [DescriptionWithFileLabel("Centimeters/minute", "CentimetersMinute")]
            CENTIMETER_MINUTES,
            [DescriptionWithFileLabel("Centimeters/hour", "CentimetersHour")]
            CENTIMETER_HOURS,
            [DescriptionWithFileLabel("Centimeters/day", "CentimetersDay")]
            CENTIMETER_DAYS,
            [DescriptionWithFileLabel("Centimeters/month", "CentimetersMonth")]
            CENTIMETER_MONTHS,
            [DescriptionWithFileLabel("Centimeters/year", "CentimetersYear")]
            CENTIMETER_YEARS,

            [DescriptionWithFileLabel("Millimeters/second", "MillimetersSecond")]
            MILLIMETER_SECONDS,
            [DescriptionWithFileLabel("Millimeters/minute", "MillimetersMinute")]
            MILLIMETER_MINUTES,
            [DescriptionWithFileLabel("Millimeters/hour", "MillimetersHour")]
            MILLIMETER_HOURS,
            [DescriptionWithFileLabel("Millimeters/day", "MillimetersDay")]
            MILLIMETER_DAYS,
            [DescriptionWithFileLabel("Millimeters/month", "MillimetersMonth")]
            MILLIMETER_MONTHS,
            [DescriptionWithFileLabel("Millimeters/year", "MillimetersYear")]
            MILLIMETER_YEARS

        };

        /// <summary>
        /// Twelve choices, feet then inches, over the same six time spans. permeability() and
        /// convert_permeability read this one only while IsMetric is false.
        /// </summary>
        public enum PermeabilityUnitsImperial : int
        {
            [DescriptionWithFileLabel("Feet/second", "FeetSecond")]
            FEET_SECONDS,
            [DescriptionWithFileLabel("Feet/minute", "FeetMinute")]
            FEET_MINUTES,
            [DescriptionWithFileLabel("Feet/hour", "FeetHour")]
            FEET_HOURS,
            [DescriptionWithFileLabel("Feet/day", "FeetDay")]
            FEET_DAYS,
            [DescriptionWithFileLabel("Feet/month", "FeetMonth")]
            FEET_MONTHS,
            [DescriptionWithFileLabel("Feet/year", "FeetYear")]
            FEET_YEARS,

             [DescriptionWithFileLabel("Inches/second", "InchesSecond")]
            INCHES_SECOND,
            [DescriptionWithFileLabel("Inches/minute", "InchesMinute")]
            INCHES_MINUTES,
            [DescriptionWithFileLabel("Inches/hour", "InchesHour")]
            INCHES_HOURS,
            [DescriptionWithFileLabel("Inches/day", "InchesDay")]
            INCHES_DAYS,
            [DescriptionWithFileLabel("Inches/month", "InchesMonth")]
            INCHES_MONTHS,
            [DescriptionWithFileLabel("Inches/year", "InchesYear")]
            INCHES_YEARS
        };

        /// <summary>
        /// Project time unit. time() labels it, TimeConversion converts between two of them, and
        /// getTimeFactor gives seconds per unit, counting a month as 2,628,000 s (one twelfth of a
        /// 365-day year) and a year as 31,536,000 s.
        /// </summary>
        public enum TimeUnits : int
        {
            [DescriptionWithFileLabel("Seconds", "Seconds")]
            SECONDS,
            [DescriptionWithFileLabel("Minutes", "Minutes")]
            MINUTES,
            [DescriptionWithFileLabel("Hours", "Hours")]
            HOURS,
            [DescriptionWithFileLabel("Days", "Days")]
            DAYS,
            [DescriptionWithFileLabel("Months", "Months")]
            MONTHS,
            [DescriptionWithFileLabel("Years", "Years")]
            YEARS
        };

        /// <summary>
        /// Six systems, three metric then three imperial. Each fixes both the length base (metres
        /// or feet) and the force and stress scale. IsMetricSystem names the three metric members
        /// explicitly, so a new member needs it updated along with every switch below. Those
        /// switches otherwise fall through to "Error", "undefined" or double.MaxValue.
        /// </summary>
        public enum UnitSystem : int
        {
            [DescriptionWithFileLabel("Metric, stress as MPa", "MetricMPA")]
            LORRAVIA_METRIC_MPA,
            [DescriptionWithFileLabel("Metric, stress as kPa", "MetricKPA")]
            LORRAVIA_METRIC_KPA,
            [DescriptionWithFileLabel("Metric, stress as tonnes/m2", "MetricTONNESM2")]
            LORRAVIA_METRIC_TONNES,
            [DescriptionWithFileLabel("Imperial, stress as tons/ft2", "ImperialTONSFT2")]
            LORRAVIA_IMPERIAL_TONS,
            [DescriptionWithFileLabel("Imperial, stress as ksf", "ImperialKSF")]
            LORRAVIA_IMPERIAL_KSF,
            [DescriptionWithFileLabel("Imperial, stress as psf", "ImperialPSF")]
            LORRAVIA_IMPERIAL_PSF
        };

        #endregion

        #region Members
        /// <summary>
        /// Backing fields. Unit_System, TimeUnit and Unit_Orientation have setters that raise
        /// change events. fromXML writes unit_orientation and both permeability fields directly,
        /// and copyFrom writes the permeability fields directly, so those writes raise no
        /// notification.
        /// </summary>
        UnitSystem unit_system;
        TimeUnits time_unit;
        PermeabilityUnitsMetric _permeabilityMetric;
        PermeabilityUnitsImperial _permeabilityImperial;
        UnitOrientation unit_orientation;
        #endregion

        #region View
        /// <summary>
        /// These two overrides are the values this class supplies to its DefaultsContainer base.
        /// </summary>
        public override string DescriptionString => "units";
        protected override string defaultFileName => "UnitDefaults.xml";

        /// <summary>
        /// Read only by angle(), which returns "deg" instead of the degree sign when this is true.
        /// setOriginalDefaults resets it to false, but toXML does not save it and copyFrom does not
        /// copy it.
        /// </summary>
        public bool ForHTML { get; set; }
        #endregion

        #region Constructors/Init/Copy;
        /// <summary>
        /// Default construction goes through the base's initializeDuringConstruction. The
        /// Units(Units) constructor does not; it takes every setting from copyFrom instead.
        /// </summary>
        public Units()
        {
            initializeDuringConstruction();
        }

        /// <summary>
        /// Factory defaults: metres per second and feet per second for permeability, days for time,
        /// Cartesian orientation, and a unit system asked of the application data generator. The
        /// permeability fields are assigned directly, so no event fires for them.
        /// </summary>
        protected override void setOriginalDefaults()
        {
            _permeabilityMetric = PermeabilityUnitsMetric.METER_SECONDS;
            _permeabilityImperial = PermeabilityUnitsImperial.FEET_SECONDS;
            // The null-conditional chain yields null if the container instance or its generator is
            // missing, and ?? then falls back to metric kPa. Assigning through Unit_System raises
            // events only when the value differs from the current field.
            Unit_System = AppDataGeneratorContainer.Instance?.AppDataGenerator?.GetDefaultUnitSystem() ?? UnitSystem.LORRAVIA_METRIC_KPA;
            TimeUnit = TimeUnits.DAYS;
            Unit_Orientation = UnitOrientation.LORRAVIA_UNIT_ORIENTATION_CARTESIAN;
            ForHTML = false;
        }

        /// <summary>
        /// Copies the five persisted settings from other, which must not be null. The system, time
        /// unit and orientation go through their properties, so listeners see a change event for
        /// each value that actually differs. ForHTML is not copied.
        /// </summary>
        public virtual void copyFrom(Units other)
        {
            _permeabilityMetric = other._permeabilityMetric;
            _permeabilityImperial = other._permeabilityImperial;
            Unit_System = other.Unit_System;
            TimeUnit = other.TimeUnit;
            Unit_Orientation = other.Unit_Orientation;
        }

        /// <summary>
        /// Copy constructor. All five settings come from copyFrom, and ForHTML keeps its default of
        /// false because copyFrom skips it.
        /// </summary>
        public Units(Units other)
        {
            copyFrom(other);
        }

        /// <summary>
        /// Reports a switch of measurement family. toImperial is true only when oldUnits is metric
        /// and newUnits is non-null and imperial; toMetric only for the reverse. A null on either
        /// side, or two systems of the same family such as kPa to MPa, gives both false. Example:
        /// old LORRAVIA_METRIC_KPA and new LORRAVIA_IMPERIAL_PSF give toImperial true and toMetric
        /// false.
        /// </summary>
        public static void IsConvertToMetricOrImperial(in Units oldUnits, in Units newUnits, out bool toMetric, out bool toImperial)
        {
            toImperial = (oldUnits?.IsMetric ?? false) && newUnits?.IsMetric == false;
            toMetric = oldUnits?.IsMetric == false && (newUnits?.IsMetric ?? false);
        }

        #endregion

        #region XML Save/Resume
        /// <summary>
        /// Restores the five settings from xUnits; a null element leaves every current value
        /// untouched. Each key is read with the current value's file label passed alongside it, and
        /// the returned string is mapped back to the enum through EnumViewConverter. The key names
        /// must match those toXML writes exactly.
        /// </summary>
        public override void fromXML(XObjectElement xUnits, XDocumentWithMetadata xDoc)
        {
            if (xUnits != null)
            {
                string unit_sys_str = xUnits.Item("UnitSystem", EnumViewConverter.GetEnumFileLabel(Unit_System));
                // Unit_System and TimeUnit are assigned through their properties, so a loaded
                // value that differs raises their change events, and for the system also Name.
                Unit_System = (UnitSystem)EnumViewConverter.GetEnumValueFromFileLabel(typeof(UnitSystem), unit_sys_str);

                unit_sys_str = xUnits.Item("TimeUnit", EnumViewConverter.GetEnumFileLabel(TimeUnit));
                TimeUnit = (TimeUnits)EnumViewConverter.GetEnumValueFromFileLabel(typeof(TimeUnits), unit_sys_str);

                // Both permeability choices are restored whatever the current system is, so a
                // later switch between metric and imperial finds each family's own saved choice.
                unit_sys_str = xUnits.Item("PermeabilityUnitsMetric", EnumViewConverter.GetEnumFileLabel(_permeabilityMetric));
                _permeabilityMetric = (PermeabilityUnitsMetric)EnumViewConverter.GetEnumValueFromFileLabel(typeof(PermeabilityUnitsMetric), unit_sys_str);

                unit_sys_str = xUnits.Item("PermeabilityUnitsImperial", EnumViewConverter.GetEnumFileLabel(_permeabilityImperial));
                _permeabilityImperial = (PermeabilityUnitsImperial)EnumViewConverter.GetEnumValueFromFileLabel(typeof(PermeabilityUnitsImperial), unit_sys_str);

                // Written to the field rather than through Unit_Orientation, so loading the
                // orientation raises no event.
                unit_sys_str = xUnits.Item("UnitOrientation", EnumViewConverter.GetEnumFileLabel(unit_orientation));
                unit_orientation = (UnitOrientation)EnumViewConverter.GetEnumValueFromFileLabel(typeof(UnitOrientation), unit_sys_str);
            }
        }

        /// <summary>
        /// Writes the same five keys fromXML reads, each as its enum's file label, into the element
        /// passed in, and returns that element. xUnits must not be null.
        /// </summary>
        public override XObjectElement toXML(XObjectElement xUnits, XDocumentWithMetadata xDoc)
        {
            xUnits.Item("UnitSystem", EnumViewConverter.GetEnumFileLabel(Unit_System));
            xUnits.Item("TimeUnit", EnumViewConverter.GetEnumFileLabel(TimeUnit));
            xUnits.Item("PermeabilityUnitsMetric", EnumViewConverter.GetEnumFileLabel(_permeabilityMetric));
            xUnits.Item("PermeabilityUnitsImperial", EnumViewConverter.GetEnumFileLabel(_permeabilityImperial));
            xUnits.Item("UnitOrientation", EnumViewConverter.GetEnumFileLabel(unit_orientation));
            return xUnits;
        }
        #endregion

        #region Properties
        /// <summary>
        /// A real change raises a Unit_System event carrying the old and new values, then a Name
        /// event. IsMetric and UseLargeDefaults also derive from this value but get no event of
        /// their own. Assigning the current value does nothing.
        /// </summary>
        public UnitSystem Unit_System
        {
            get { return unit_system; }
            set
            {
                if (value != unit_system)
                {
                    UnitSystem old = unit_system;
                    unit_system = value;
                    RaisePropertyChanged("Unit_System", old, value);
                    // Name is re-announced here because it is computed from Unit_System and has no
                    // setter of its own.
                    RaisePropertyChanged("Name");
                }
            }
        }

        /// <summary>
        /// Display name from GetName, for example "Metric kPa" or "Imperial ksf".
        /// </summary>
        public string Name => GetName(Unit_System);

        public bool IsMetric => IsMetricSystem(Unit_System);

        /// <summary>
        /// True for LORRAVIA_METRIC_MPA, LORRAVIA_METRIC_TONNES, LORRAVIA_IMPERIAL_TONS and
        /// LORRAVIA_IMPERIAL_KSF, whose stress units are MPa, t/m2, tons/ft2 and ksf. False for
        /// kPa, psf and any value outside the six cases.
        /// </summary>
        public bool UseLargeDefaults
        {
            get
            {
                bool large = false;
                switch (Unit_System)
                {
                    case UnitSystem.LORRAVIA_METRIC_MPA:
                        large = true;
                        break;
                    case UnitSystem.LORRAVIA_METRIC_KPA:
                        break;
                    case UnitSystem.LORRAVIA_METRIC_TONNES:
                        large = true;
                        break;
                    case UnitSystem.LORRAVIA_IMPERIAL_TONS:
                        large = true;
                        break;
                    case UnitSystem.LORRAVIA_IMPERIAL_KSF:
                        large = true;
                        break;
                    case UnitSystem.LORRAVIA_IMPERIAL_PSF:
                        break;
                }
                return large;
            }
        }

        /// <summary>
        /// Read by time() and so by every compound label containing a time, and by the global
        /// permeability factors. A change raises a TimeUnit event without old and new values.
        /// </summary>
        public TimeUnits TimeUnit
        {
            get
            {
                return time_unit;
            }
            set
            {
                if (value != time_unit)
                {
                    time_unit = value;
                    RaisePropertyChanged("TimeUnit");
                }
            }
        }

        /// <summary>
        /// The setter stores the value without raising any change event, unlike the unit system,
        /// time unit and orientation.
        /// </summary>
        public PermeabilityUnitsMetric Permeability_Metric
        {
            get
            {
                return _permeabilityMetric;
            }
            set
            {
                if (value != _permeabilityMetric)
                {
                    _permeabilityMetric = value;
                }
            }
        }

        /// <summary>
        /// Same as Permeability_Metric but for the imperial choice; no event is raised.
        /// </summary>
        public PermeabilityUnitsImperial Permeability_Imperial
        {
            get
            {
                return _permeabilityImperial;
            }
            set
            {
                if (value != _permeabilityImperial)
                {
                    _permeabilityImperial = value;
                }
            }
        }

        /// <summary>
        /// Raises Unit_Orientation only on a real change; fromXML bypasses this setter.
        /// </summary>
        public UnitOrientation Unit_Orientation
        {
            get
            {
                return unit_orientation;
            }
            set
            {
                if (value != unit_orientation)
                {
                    unit_orientation = value;
                    RaisePropertyChanged("Unit_Orientation");
                }
            }
        }
        #endregion

        #region Label Setter Methods
        /// <summary>
        /// Smallest length label: "mm" in metric and "in" in imperial. Every style except NAME
        /// gives the same text.
        /// </summary>
        public string very_small_length(LabelLength text_style = LabelLength.LONG)
        {
            if (text_style == LabelLength.NAME)
            {
                return "Very Small Length";
            }
            else
            {
                if (IsMetric)
                    return "mm";
                else
                    return "in";
            }
        }

        /// <summary>
        /// Metric gives "cm" and imperial "in", the same imperial label as very_small_length, while
        /// their imperial conversions start from centimetres and millimetres respectively.
        /// </summary>
        public string small_length(LabelLength text_style = LabelLength.LONG)
        {
            if (text_style == LabelLength.NAME)
            {
                return "Small Length";
            }
            else
            {
                if (IsMetric)
                    return "cm";
                else
                    return "in";
            }
        }

        /// <summary>
        /// Base length label, "m" or "ft", from which most compound labels start. The style matters
        /// only for NAME.
        /// </summary>
        public string length(LabelLength text_style = LabelLength.LONG)
        {
            if (text_style == LabelLength.NAME)
            {
                return "Length";
            }
            else
            {
                if (IsMetric)
                    return "m";
                else
                    return "ft";
            }
        }

        /// <summary>
        /// Prefixes "1/" to the length label, giving "1/m" or "1/ft".
        /// </summary>
        public string one_over_length(LabelLength text_style = LabelLength.LONG)
        {
            if (text_style == LabelLength.NAME)
            {
                return "One Over Length";
            }
            else
            {
                return "1/" + length(text_style);
            }
        }

        /// <summary>
        /// Reuses the force label, so weight reads "kN" in the kPa system and "kips" in the ksf
        /// system.
        /// </summary>
        public string weight(LabelLength text_style = LabelLength.LONG)
        {
            if (text_style == LabelLength.NAME)
            {
                return "Weight";
            }
            else
            {
                return force(text_style);
            }
        }

        /// <summary>
        /// Appends a plain "3" rather than a superscript, giving "m3" or "ft3".
        /// </summary>
        public string volume(LabelLength text_style = LabelLength.LONG)
        {
            if (text_style == LabelLength.NAME)
            {
                return "Volume";
            }
            else
            {
                string length_label = length(text_style);
                return length_label + "3";
            }
        }

        /// <summary>
        /// Has no NAME branch, so NAME reaches length and time separately and comes back as
        /// "Length/Time". With LONG in the metric days setting the label is "m/days", and with
        /// SHORT it is "m/d".
        /// </summary>
        public string length_per_time(LabelLength text_style = LabelLength.LONG)
        {
            return length(text_style) + "/" + time(text_style);
        }

        /// <summary>
        /// Metric systems give "kilograms" for LONG and "kg" for SHORT or EXPANDED; imperial
        /// systems give "pound-mass" or "lbm". A system outside the switch cases leaves "Error".
        /// </summary>
        public string mass(LabelLength text_style = LabelLength.LONG)
        {
            string ret = "Error";

            if (text_style == LabelLength.NAME)
            {
                return "Mass";
            }
            else
            {
                switch (Unit_System)
                {
                    case UnitSystem.LORRAVIA_METRIC_MPA:
                    case UnitSystem.LORRAVIA_METRIC_KPA:
                    case UnitSystem.LORRAVIA_METRIC_TONNES:
                        if (text_style == LabelLength.LONG)
                            ret = "kilograms";
                        else
                            ret = "kg";
                        break;
                    case UnitSystem.LORRAVIA_IMPERIAL_TONS:
                    case UnitSystem.LORRAVIA_IMPERIAL_KSF:
                    case UnitSystem.LORRAVIA_IMPERIAL_PSF:
                        if (text_style == LabelLength.LONG)
                            ret = "pound-mass";
                        else
                            ret = "lbm";
                        break;
                }
            }
            return ret;
        }

        /// <summary>
        /// The label depends only on the system, not on SHORT, LONG or EXPANDED. The kPa, tonnes
        /// and imperial tons systems give "tons", MPa gives "ktons", ksf gives "kips" and psf gives
        /// "lbs". The last two match force() in those systems.
        /// </summary>
        public string nodal_mass(LabelLength text_style = LabelLength.LONG)
        {
            string ret = "Error";

            if (text_style == LabelLength.NAME)
            {
                return "Mass";
            }
            else
            {
                switch (Unit_System)
                {
                    case UnitSystem.LORRAVIA_METRIC_KPA:
                    case UnitSystem.LORRAVIA_METRIC_TONNES:
                    case UnitSystem.LORRAVIA_IMPERIAL_TONS:
                        ret = "tons";
                        break;
                    case UnitSystem.LORRAVIA_METRIC_MPA:
                        ret = "ktons";
                        break;
                    case UnitSystem.LORRAVIA_IMPERIAL_KSF:
                        ret = "kips";
                        break;
                    case UnitSystem.LORRAVIA_IMPERIAL_PSF:
                        ret = "lbs";
                        break;
                }
            }

            return ret;
        }

        // e.g., inflow
        public string volume_per_time(LabelLength text_style = LabelLength.LONG)
        {
            // Volume over time, for example "m3/days" with LONG. NAME gives "Volume/Time" because
            // this method has no NAME check.
            return volume(text_style) + "/" + time(text_style);
        }

        /// <summary>
        /// Appends "2", giving "m2" or "ft2".
        /// </summary>
        public string area(LabelLength text_style = LabelLength.LONG)
        {
            if (text_style == LabelLength.NAME)
            {
                return "Area";
            }
            else
            {
                return length(text_style) + "2";
            }
        }

        /// <summary>
        /// Appends "4" to the length label, giving "m4" or "ft4".
        /// </summary>
        public string moment_of_inertia(LabelLength text_style = LabelLength.LONG)
        {
            if (text_style == LabelLength.NAME)
            {
                return "Moment of Inertia";
            }
            else
            {
                return length(text_style) + "4";
            }
        }

        /// <summary>
        /// Squares the smallest length, giving "mm2" or "in2".
        /// </summary>
        public string very_small_area(LabelLength text_style = LabelLength.LONG)
        {
            if (text_style == LabelLength.NAME)
            {
                return "Very Small Area";
            }
            else
            {
                return very_small_length(text_style) + "2";
            }
        }

        /// <summary>
        /// "MN", "kN", "kips" and "lbs" come back regardless of style. Only the tonnes and tons
        /// systems vary by style, and only imperial tons spells out "short tons (2000 lbs)" for
        /// EXPANDED. Moment, stiffness, unit weight and the per-length force labels are all built
        /// on this method.
        /// </summary>
        public string force(LabelLength text_style = LabelLength.LONG)
        {
            string ret = "Error";

            if (text_style == LabelLength.NAME)
            {
                return "Force";
            }
            else
            {
                switch (Unit_System)
                {
                        case UnitSystem.LORRAVIA_METRIC_MPA:
                        ret = "MN";
                        break;
                    case UnitSystem.LORRAVIA_METRIC_KPA:
                        ret = "kN";
                        break;
                    case UnitSystem.LORRAVIA_METRIC_TONNES:
                        // SHORT gives "t" in both the tonnes and the tons systems, so the short
                        // labels alone do not tell metric tonnes from short tons.
                        switch (text_style)
                        {
                            case LabelLength.SHORT:
                                ret = "t";
                                break;
                            case LabelLength.LONG:
                                ret = "tonnes";
                                break;
                            case LabelLength.EXPANDED:
                                ret = "tonnes";
                                break;
                        }
                        break;
                    case UnitSystem.LORRAVIA_IMPERIAL_TONS:
                        switch (text_style)
                        {
                            case LabelLength.SHORT:
                                ret = "t";
                                break;
                            case LabelLength.LONG:
                                ret = "tons";
                                break;
                            case LabelLength.EXPANDED:
                                ret = "short tons (2000 lbs)";
                                break;
                        }
                        break;
                    case UnitSystem.LORRAVIA_IMPERIAL_KSF:
                        ret = "kips";
                        break;
                    case UnitSystem.LORRAVIA_IMPERIAL_PSF:
                        ret = "lbs";
                        break;
                }
            }

            return ret;
        }

        /// <summary>
        /// Force per length, for example "kN/m" or "kips/ft".
        /// </summary>
        public string axial_force(LabelLength text_style = LabelLength.LONG)
        {
            if (text_style == LabelLength.NAME)
            {
                return "Axial Force";
            }
            else
            {
                return force(text_style) + "/" + length(text_style);
            }
        }

        /// <summary>
        /// Same composition as axial_force, force per length, with its own NAME text.
        /// </summary>
        public string shear_force(LabelLength text_style = LabelLength.LONG)
        {
            if (text_style == LabelLength.NAME)
            {
                return "Shear Force";
            }
            else
            {
                return force(text_style) + "/" + length(text_style);
            }
        }

        /// <summary>
        /// EXPANDED spells the unit as force per length per length, for example "kN/m/m" in the kPa
        /// system. SHORT and LONG give the named stress unit "MPa", "kPa", "ksf" or "psf". The
        /// exceptions are the tonnes and tons systems, which have no single symbol and are composed
        /// from force and area.
        /// </summary>
        public string pressure(LabelLength text_style = LabelLength.LONG)
        {
            string ret = "Error";

            if (text_style == LabelLength.NAME)
            {
                return "Pressure";
            }
            else if (text_style == LabelLength.EXPANDED)
            {
                return force(text_style) + "/" + length(text_style) + "/" + length(text_style);
            }
            else
            {
                switch (Unit_System)
                {
                    case UnitSystem.LORRAVIA_METRIC_MPA:
                        ret = "MPa";
                        break;
                    case UnitSystem.LORRAVIA_METRIC_KPA:
                        ret = "kPa";
                        break;
                    case UnitSystem.LORRAVIA_METRIC_TONNES:
                    case UnitSystem.LORRAVIA_IMPERIAL_TONS:
                        // For example "t/m2" with SHORT in the tonnes system, or "tons/ft2" with
                        // LONG in the tons system.
                        ret = force(text_style) + "/" + area(text_style);
                        break;
                    case UnitSystem.LORRAVIA_IMPERIAL_KSF:
                        ret = "ksf";
                        break;
                    case UnitSystem.LORRAVIA_IMPERIAL_PSF:
                        ret = "psf";
                        break;
                }
            }

            return ret;
        }

        /// <summary>
        /// Force per volume, for example "kN/m3" or "lbs/ft3".
        /// </summary>
        public string unit_weight(LabelLength text_style = LabelLength.LONG)
        {
            if (text_style == LabelLength.NAME)
            {
                return "Unit Weight";
            }
            else
            {
                return force(text_style) + "/" + volume(text_style);
            }
        }

        /// <summary>
        /// Force per length, the same text as axial_force and stiffness.
        /// </summary>
        public string bond_strength(LabelLength text_style = LabelLength.LONG)
        {
            if (text_style == LabelLength.NAME)
            {
                return "Bond Strength";
            }
            else
            {
                return force(text_style) + "/" + length(text_style);
            }
        }

        /// <summary>
        /// Uses the pressure label unchanged.
        /// </summary>
        public string shear_strength(LabelLength text_style = LabelLength.LONG)
        {
            if (text_style == LabelLength.NAME)
            {
                return "Shear Strength";
            }
            else
            {
                return pressure(text_style);
            }
        }

        /// <summary>
        /// Pressure per length, for example "kPa/m", or "tonnes/m2/m" with LONG in the tonnes
        /// system.
        /// </summary>
        public string joint_stiffness(LabelLength text_style = LabelLength.LONG)
        {
            if (text_style == LabelLength.NAME)
            {
                return "Joint Stiffness";
            }
            else
            {
                return pressure(text_style) + "/" + length(text_style);
            }
        }

        /// <summary>
        /// Force per length, for example "MN/m" in the MPa system.
        /// </summary>
        public string stiffness(LabelLength text_style = LabelLength.LONG)
        {
            if (text_style == LabelLength.NAME)
            {
                return "Stiffness";
            }
            else
            {
                return force(text_style) + "/" + length(text_style);
            }
        }

        /// <summary>
        /// Length per project time unit, the same text as velocity.
        /// </summary>
        public string flux(LabelLength text_style = LabelLength.LONG)
        {
            if (text_style == LabelLength.NAME)
            {
                return "Flux";
            }
            else
            {
                return length(text_style) + "/" + time(text_style);
            }
        }

        /// <summary>
        /// Same text as volume_per_time, except that NAME gives "Flow Rate".
        /// </summary>
        public string flow_rate(LabelLength text_style = LabelLength.LONG)
        {
            if (text_style == LabelLength.NAME)
            {
                return "Flow Rate";
            }
            else
            {
                return volume(text_style) + "/" + time(text_style);
            }
        }

        /// <summary>
        /// Force and length are joined with no separator, giving "kNm", "MNm" or "kipsft".
        /// </summary>
        public string moment(LabelLength text_style = LabelLength.LONG)
        {
            if (text_style == LabelLength.NAME)
            {
                return "Moment";
            }
            else
            {
                return force(text_style) + length(text_style);
            }
        }

        /// <summary>
        /// Moment per length, for example "kNm/m".
        /// </summary>
        public string hoop_moment(LabelLength text_style = LabelLength.LONG)
        {
            if (text_style == LabelLength.NAME)
            {
                return "Hoop Moment";
            }
            else
            {
                return force(text_style) + length(text_style) + "/" + length(text_style);
            }
        }

        /// <summary>
        /// SHORT gives the abbreviations "s", "min", "h", "d", "mon" and "y"; LONG and EXPANDED
        /// both give plural words. Every compound label that contains a time inherits this choice,
        /// so "m/d" versus "m/days" depends on the style passed down.
        /// </summary>
        public string time(LabelLength text_style = LabelLength.LONG)
        {
            string ret = "Error";

            if (text_style == LabelLength.NAME)
            {
                return "Time";
            }
            else
            {
                if (text_style == LabelLength.SHORT)
                {
                    switch (TimeUnit)
                    {
                        case TimeUnits.SECONDS:
                            ret = "s";
                            break;
                        case TimeUnits.MINUTES:
                            ret = "min";
                            break;
                        case TimeUnits.HOURS:
                            ret = "h";
                            break;
                        case TimeUnits.DAYS:
                            ret = "d";
                            break;
                        case TimeUnits.MONTHS:
                            ret = "mon";
                            break;
                        case TimeUnits.YEARS:
                            ret = "y";
                            break;
                    }
                }
                else
                {
                    switch (TimeUnit)
                    {
                        case TimeUnits.SECONDS:
                            ret = "seconds";
                            break;
                        case TimeUnits.MINUTES:
                            ret = "minutes";
                            break;
                        case TimeUnits.HOURS:
                            ret = "hours";
                            break;
                        case TimeUnits.DAYS:
                            ret = "days";
                            break;
                        case TimeUnits.MONTHS:
                            ret = "months";
                            break;
                        case TimeUnits.YEARS:
                            ret = "years";
                            break;
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Ignores text_style entirely, even NAME, and always returns a symbol. HTML output gets
        /// "deg" instead of the degree sign.
        /// </summary>
        public string angle(LabelLength text_style = LabelLength.LONG)
        {
            if (ForHTML)
            {
                return "deg";
            }
            return "°";
        }

        /// <summary>
        /// Same text as flux, length per project time unit.
        /// </summary>
        public string velocity(LabelLength text_style = LabelLength.LONG)
        {
            if (text_style == LabelLength.NAME)
            {
                return "Velocity";
            }
            else
            {
                return length(text_style) + "/" + time(text_style);
            }
        }

        /// <summary>
        /// "Rad/" followed by the time label, for example "Rad/s" with SHORT in the seconds
        /// setting.
        /// </summary>
        public string angularVelocity(LabelLength text_style = LabelLength.LONG)
        {
            if (text_style == LabelLength.NAME)
            {
                return "Angular Velocity";
            }
            else
            {
                return "Rad/" + time(text_style);
            }
        }

        /// <summary>
        /// Appends "2" after the time label, so SHORT gives "m/s2" but LONG gives "m/seconds2".
        /// </summary>
        public string acceleration(LabelLength text_style = LabelLength.LONG)
        {
            if (text_style == LabelLength.NAME)
            {
                return "Acceleration";
            }
            else
            {
                return length(text_style) + "/" + time(text_style) + "2";
            }
        }

        /// <summary>
        /// Uses the pressure label unchanged.
        /// </summary>
        public string sigma(LabelLength text_style = LabelLength.LONG)
        {
            if (text_style == LabelLength.NAME)
            {
                return "Sigma";
            }
            else
            {
                return pressure(text_style);
            }
        }

        /// <summary>
        /// Uses the pressure label unchanged.
        /// </summary>
        public string stress(LabelLength text_style = LabelLength.LONG)
        {
            if (text_style == LabelLength.NAME)
            {
                return "Stress";
            }
            else
            {
                return pressure(text_style);
            }
        }

        // show units normally
        public string permeability(LabelLength text_style = LabelLength.SHORT)
        {
            // Defaults to SHORT, unlike most labels here. IsMetric picks the metric or imperial
            // permeability choice, and the static helpers below format it.
            string ret = "Error";

            if (text_style == LabelLength.NAME)
            {
                return "Permeability";
            }
            else if (IsMetric)
            {
                // The choice belonging to the other family is kept but ignored, so switching
                // families brings back the earlier pick.
                ret = PermeabilityMetricToString(Permeability_Metric, text_style);
            }
            else
            {
                ret = PermeabilityImperialToString(Permeability_Imperial, text_style);
            }

            return ret;
        }

        /// <summary>
        /// Defaults to SHORT. Metric systems give kJ. Imperial tons gives poundal-ft, while the ksf
        /// and psf systems give foot-pound-force, so the imperial systems do not share one energy
        /// label.
        /// </summary>
        public string energy(LabelLength text_style = LabelLength.SHORT)
        {
            string ret = "Error";

            if (text_style == LabelLength.NAME)
            {
                return "Energy";
            }
            else
            {
                switch (Unit_System)
                {
                    case UnitSystem.LORRAVIA_METRIC_MPA:
                    case UnitSystem.LORRAVIA_METRIC_KPA:
                    case UnitSystem.LORRAVIA_METRIC_TONNES:
                        if (text_style == LabelLength.LONG)
                            ret = "kilojoules";
                        else
                            ret = "kJ";
                        break;
                    case UnitSystem.LORRAVIA_IMPERIAL_TONS:
                        if (text_style == LabelLength.LONG)
                            ret = "poundal-ft"; // lbm-ft/s^2 * ft
                        else
                            ret = "pdl-ft";
                        break;
                    case UnitSystem.LORRAVIA_IMPERIAL_KSF:
                    case UnitSystem.LORRAVIA_IMPERIAL_PSF:
                        if (text_style == LabelLength.LONG)
                            ret = "foot-pound-force";
                        else
                            ret = "ft-lbf";
                        break;
                }
            }

            return ret;
        }

        /// <summary>
        /// Returns "%" for every style except NAME.
        /// </summary>
        public string percent(LabelLength text_style = LabelLength.LONG)
        {
            if (text_style == LabelLength.NAME)
            {
                return "Percent";
            }
            else
            {
               return "%";
            }
        }

        /// <summary>
        /// Defaults to SHORT, giving "kg/m3" in metric or "lbm/ft3" in imperial.
        /// </summary>
        public string density(LabelLength text_style = LabelLength.SHORT)
        {
            if (text_style == LabelLength.NAME)
            {
                return "Density";
            }
            else
            {
                return mass(text_style) + "/" + volume(text_style);
            }
        }

        /// <summary>
        /// Static, so it can label a permeability choice other than the current one. SHORT gives
        /// abbreviations that match time()'s, such as "cm/d"; LONG gives full words such as
        /// "centimeters/day". Any style other than NAME, SHORT or LONG returns "Error".
        /// </summary>
        public static string PermeabilityMetricToString(PermeabilityUnitsMetric unitsMetric, LabelLength text_style = LabelLength.SHORT)
        {
            string ret = "Error";

            if (text_style == LabelLength.NAME)
            {
                return "Permeability";
            }
            else if (text_style == LabelLength.SHORT)
            {
                switch (unitsMetric)
                {
                    case PermeabilityUnitsMetric.CENTIMETER_DAYS:
                        ret = "cm/d";
                        break;
                    case PermeabilityUnitsMetric.CENTIMETER_HOURS:
                        ret = "cm/h";
                        break;
                    case PermeabilityUnitsMetric.CENTIMETER_MINUTES:
                        ret = "cm/min";
                        break;
                    case PermeabilityUnitsMetric.CENTIMETER_MONTHS:
                        ret = "cm/mon";
                        break;
                    case PermeabilityUnitsMetric.CENTIMETER_SECONDS:
                        ret = "cm/s";
                        break;
                    case PermeabilityUnitsMetric.CENTIMETER_YEARS:
                        ret = "cm/y";
                        break;
                    case PermeabilityUnitsMetric.METER_DAYS:
                        ret = "m/d";
                        break;
                    case PermeabilityUnitsMetric.METER_HOURS:
                        ret = "m/h";
                        break;
                    case PermeabilityUnitsMetric.METER_MINUTES:
                        ret = "m/min";
                        break;
                    case PermeabilityUnitsMetric.METER_MONTHS:
                        ret = "m/mon";
                        break;
                    case PermeabilityUnitsMetric.METER_SECONDS:
                        ret = "m/s";
                        break;
                    case PermeabilityUnitsMetric.METER_YEARS:
                        ret = "m/y";
                        break;
                    case PermeabilityUnitsMetric.MILLIMETER_DAYS:
                        ret = "mm/d";
                        break;
                    case PermeabilityUnitsMetric.MILLIMETER_HOURS:
                        ret = "mm/h";
                        break;
                    case PermeabilityUnitsMetric.MILLIMETER_MINUTES:
                        ret = "mm/min";
                        break;
                    case PermeabilityUnitsMetric.MILLIMETER_MONTHS:
                        ret = "mm/mon";
                        break;
                    case PermeabilityUnitsMetric.MILLIMETER_SECONDS:
                        ret = "mm/s";
                        break;
                    case PermeabilityUnitsMetric.MILLIMETER_YEARS:
                        ret = "mm/y";
                        break;
                }
            }
            else if (text_style == LabelLength.LONG)
            {
                switch (unitsMetric)
                {
                    case PermeabilityUnitsMetric.CENTIMETER_DAYS:
                        ret = "centimeters/day";
                        break;
                    case PermeabilityUnitsMetric.CENTIMETER_HOURS:
                        ret = "centimeters/hour";
                        break;
                    case PermeabilityUnitsMetric.CENTIMETER_MINUTES:
                        ret = "centimeters/minute";
                        break;
                    case PermeabilityUnitsMetric.CENTIMETER_MONTHS:
                        ret = "centimeters/month";
                        break;
                    case PermeabilityUnitsMetric.CENTIMETER_SECONDS:
                        ret = "centimeters/second";
                        break;
                    case PermeabilityUnitsMetric.CENTIMETER_YEARS:
                        ret = "centimeters/year";
                        break;
                    case PermeabilityUnitsMetric.METER_DAYS:
                        ret = "meters/day";
                        break;
                    case PermeabilityUnitsMetric.METER_HOURS:
                        ret = "meters/hour";
                        break;
                    case PermeabilityUnitsMetric.METER_MINUTES:
                        ret = "meters/minute";
                        break;
                    case PermeabilityUnitsMetric.METER_MONTHS:
                        ret = "meters/month";
                        break;
                    case PermeabilityUnitsMetric.METER_SECONDS:
                        ret = "meters/second";
                        break;
                    case PermeabilityUnitsMetric.METER_YEARS:
                        ret = "meters/year";
                        break;
                    case PermeabilityUnitsMetric.MILLIMETER_DAYS:
                        ret = "millimeters/day";
                        break;
                    case PermeabilityUnitsMetric.MILLIMETER_HOURS:
                        ret = "millimeters/hour";
                        break;
                    case PermeabilityUnitsMetric.MILLIMETER_MINUTES:
                        ret = "millimeters/minute";
                        break;
                    case PermeabilityUnitsMetric.MILLIMETER_MONTHS:
                        ret = "millimeters/month";
                        break;
                    case PermeabilityUnitsMetric.MILLIMETER_SECONDS:
                        ret = "millimeters/second";
                        break;
                    case PermeabilityUnitsMetric.MILLIMETER_YEARS:
                        ret = "millimeters/year";
                        break;
                }
            }

            return ret;
        }

        /// <summary>
        /// Imperial counterpart with the same style handling: SHORT gives "ft/d" or "in/h", LONG
        /// gives "feet/day" or "inches/hour", and other non-NAME styles give "Error".
        /// </summary>
        public static string PermeabilityImperialToString(PermeabilityUnitsImperial unitsImperial, LabelLength text_style = LabelLength.SHORT)
        {
            string ret = "Error";

            if (text_style == LabelLength.NAME)
            {
                return "Permeability";
            }
            else if (text_style == LabelLength.SHORT)
            {
                switch (unitsImperial)
                {
                    case PermeabilityUnitsImperial.FEET_DAYS:
                        ret = "ft/d";
                        break;
                    case PermeabilityUnitsImperial.FEET_HOURS:
                        ret = "ft/h";
                        break;
                    case PermeabilityUnitsImperial.FEET_MINUTES:
                        ret = "ft/min";
                        break;
                    case PermeabilityUnitsImperial.FEET_MONTHS:
                        ret = "ft/mon";
                        break;
                    case PermeabilityUnitsImperial.FEET_SECONDS:
                        ret = "ft/s";
                        break;
                    case PermeabilityUnitsImperial.FEET_YEARS:
                        ret = "ft/y";
                        break;

                    case PermeabilityUnitsImperial.INCHES_DAYS:
                        ret = "in/d";
                        break;
                    case PermeabilityUnitsImperial.INCHES_HOURS:
                        ret = "in/h";
                        break;
                    case PermeabilityUnitsImperial.INCHES_MINUTES:
                        ret = "in/min";
                        break;
                    case PermeabilityUnitsImperial.INCHES_MONTHS:
                        ret = "in/mon";
                        break;
                    case PermeabilityUnitsImperial.INCHES_SECOND:
                        ret = "in/s";
                        break;
                    case PermeabilityUnitsImperial.INCHES_YEARS:
                        ret = "in/y";
                        break;
                }
            }
            else if (text_style == LabelLength.LONG)
            {
                switch (unitsImperial)
                {
                    case PermeabilityUnitsImperial.FEET_DAYS:
                        ret = "feet/day";
                        break;
                    case PermeabilityUnitsImperial.FEET_HOURS:
                        ret = "feet/hour";
                        break;
                    case PermeabilityUnitsImperial.FEET_MINUTES:
                        ret = "feet/minute";
                        break;
                    case PermeabilityUnitsImperial.FEET_MONTHS:
                        ret = "feet/month";
                        break;
                    case PermeabilityUnitsImperial.FEET_SECONDS:
                        ret = "feet/second";
                        break;
                    case PermeabilityUnitsImperial.FEET_YEARS:
                        ret = "feet/year";
                        break;

                    case PermeabilityUnitsImperial.INCHES_DAYS:
                        ret = "inches/day";
                        break;
                    case PermeabilityUnitsImperial.INCHES_HOURS:
                        ret = "inches/hour";
                        break;
                    case PermeabilityUnitsImperial.INCHES_MINUTES:
                        ret = "inches/minute";
                        break;
                    case PermeabilityUnitsImperial.INCHES_MONTHS:
                        ret = "inches/month";
                        break;
                    case PermeabilityUnitsImperial.INCHES_SECOND:
                        ret = "inches/second";
                        break;
                    case PermeabilityUnitsImperial.INCHES_YEARS:
                        ret = "inches/year";
                        break;
                }
            }

            return ret;
        }

        #endregion

        #region Conversion Calculators
        // return meters
        public double very_small_area_to_area(double very_small_area_value)
        {
            // Scales within the current system, without rounding. The metric systems divide by
            // 1,000,000 to go from mm² to m², and the imperial ones divide by 144 to go from in²
            // to ft². For example, 500 mm² gives 0.0005 m². double.MaxValue is left when
            // Unit_System matches no case.
            double ret = double.MaxValue;

            switch (Unit_System)
            {
                case UnitSystem.LORRAVIA_METRIC_MPA:
                    ret = very_small_area_value * (1.0 / (1000.0 * 1000.0));
                    break;
                case UnitSystem.LORRAVIA_METRIC_TONNES:
                    ret = very_small_area_value * (1.0 / (1000.0 * 1000.0));
                    break;
                case UnitSystem.LORRAVIA_METRIC_KPA:
                    ret = very_small_area_value * (1.0 / (1000.0 * 1000.0));
                    break;
                case UnitSystem.LORRAVIA_IMPERIAL_KSF:
                    ret = very_small_area_value * (1.0 / (12.0 * 12.0));
                    break;
                case UnitSystem.LORRAVIA_IMPERIAL_TONS:
                    ret = very_small_area_value * (1.0 / (12.0 * 12.0));
                    break;
                case UnitSystem.LORRAVIA_IMPERIAL_PSF:
                    ret = very_small_area_value * (1.0 / (12.0 * 12.0));
                    break;
            }

            return ret;
        }

        // return meters
        public double very_small_length_to_length(double very_small_length_value)
        {
            // Divides by 1000 (mm to m) in metric and by 12 (in to ft) in imperial, so 6 in gives
            // 0.5 ft. Like its neighbours it never switches systems, only scales within one.
            double ret = double.MaxValue;

            switch (Unit_System)
            {
                case UnitSystem.LORRAVIA_METRIC_MPA:
                    ret = very_small_length_value * (1.0 / 1000.0);
                    break;
                case UnitSystem.LORRAVIA_METRIC_TONNES:
                    ret = very_small_length_value * (1.0 / 1000.0);
                    break;
                case UnitSystem.LORRAVIA_METRIC_KPA:
                    ret = very_small_length_value * (1.0 / 1000.0);
                    break;
                case UnitSystem.LORRAVIA_IMPERIAL_KSF:
                    ret = very_small_length_value * (1.0 / 12.0);
                    break;
                case UnitSystem.LORRAVIA_IMPERIAL_TONS:
                    ret = very_small_length_value * (1.0 / 12.0);
                    break;
                case UnitSystem.LORRAVIA_IMPERIAL_PSF:
                    ret = very_small_length_value * (1.0 / 12.0);
                    break;
            }

            return ret;
        }

        // return meters
        public double small_length_to_length(double small_length_value)
        {
            // Divides by 100 (cm to m) in metric and by 12 in imperial, the same imperial factor
            // as very_small_length_to_length because both small labels are inches.
            double ret = double.MaxValue;

            switch (Unit_System)
            {
                case UnitSystem.LORRAVIA_METRIC_MPA:
                    ret = small_length_value * (1.0 / 100.0);
                    break;
                case UnitSystem.LORRAVIA_METRIC_TONNES:
                    ret = small_length_value * (1.0 / 100.0);
                    break;
                case UnitSystem.LORRAVIA_METRIC_KPA:
                    ret = small_length_value * (1.0 / 100.0);
                    break;
                case UnitSystem.LORRAVIA_IMPERIAL_KSF:
                    ret = small_length_value * (1.0 / 12.0);
                    break;
                case UnitSystem.LORRAVIA_IMPERIAL_TONS:
                    ret = small_length_value * (1.0 / 12.0);
                    break;
                case UnitSystem.LORRAVIA_IMPERIAL_PSF:
                    ret = small_length_value * (1.0 / 12.0);
                    break;
            }

            return ret;
        }

        public double diameter_to_area(double diameter)
        {
            // Circle area πd²/4, in the square of whatever unit d is given in; d = 2 gives about
            // 3.1416.
            return (Math.PI / 4.0) * diameter * diameter;
        }

        // need to pass in our value depicted as metric MPa
        // already accounts for significant digits by rounding the double
        // num_dec is num decimal digits, not num sig digits
        // input is small_length in cm
        public double convert_small_length(double metric_MPA_value, int num_dec)
        {
            // In metric systems mi_1_convert returns the centimetre value unchanged. In imperial
            // ones it becomes inches, so 10 cm × 0.3937 = 3.937 in, rounded to num_dec.
            const double INCH_PER_CM = 0.39370078740157477;

            return mi_1_convert(metric_MPA_value, num_dec, INCH_PER_CM);
        }

        // need to pass in our value depicted as metric MPa
        // already accounts for significant digits by rounding the double
        // num_dec is num decimal digits, not num sig digits
        // input is very_small_length in mm
        public double convert_very_small_length(double metric_MPA_value, int num_dec)
        {
            // The factor is 1/25.4, so 25.4 mm becomes 1 in under any imperial system.
            const double INCH_PER_MM = 0.03937007874015748;

            return mi_1_convert(metric_MPA_value, num_dec, INCH_PER_MM);
        }

        // need to pass in our value depicted as metric MPa
        // already accounts for significant digits by rounding the double
        // num_dec is num decimal digits, not num sig digits
        // input is very_small_area in mm^2
        public double convert_very_small_area(double metric_MPA_value, int num_dec)
        {
            // The factor is 1/25.4², so 645.16 mm² becomes 1 in².
            const double SQUARE_INCH_PER_SQUARE_MM = 0.0015500031000062;

            return mi_1_convert(metric_MPA_value, num_dec, SQUARE_INCH_PER_SQUARE_MM);
        }

        // need to pass in our value depicted as metric MPa
        // already accounts for significant digits by rounding the double
        // num_dec is num decimal digits, not num sig digits
        // input is length in m
        public double convert_length(double metric_MPA_value, int num_dec)
        {
            // FOOT_PER_M works out to about 3.28084, so 10 m becomes 32.8084 ft in any imperial
            // system; metric systems return the metres unchanged.
            const double INCH_PER_M = 1.0 / 0.0254;
            const double FOOT_PER_M = INCH_PER_M / 12.0;

            return mi_1_convert(metric_MPA_value, num_dec, FOOT_PER_M);
        }

        // need to pass in our value depicted as metric MPa
        // already accounts for significant digits by rounding the double
        // num_dec is num decimal digits, not num sig digits
        // input is flux in m
        public double convert_flux(double metric_MPA_value, int num_dec)
        {
            // Uses the same foot-per-metre factor as convert_length; no time scaling happens here,
            // so the value stays per the same time unit.
            const double INCH_PER_M = 1.0 / 0.0254;
            const double FOOT_PER_M = INCH_PER_M / 12.0;

            return mi_1_convert(metric_MPA_value, num_dec, FOOT_PER_M);
        }

        // need to pass in our value depicted as metric MPa
        // already accounts for significant digits by rounding the double
        // num_dec is num decimal digits, not num sig digits
        // input is 1 over length in 1/m
        public double convert_one_over_length(double metric_MPA_value, int num_dec)
        {
            // Multiplying a per-metre value by 0.3048 gives a per-foot value, because one foot is
            // 0.3048 m. For example, 2 per m becomes 0.6096 per ft.
            const double CM_PER_FOOT = 0.3048;

            return mi_1_convert(metric_MPA_value, num_dec, CM_PER_FOOT);
        }

        // need to pass in our value depicted as metric MPa
        // already accounts for significant digits by rounding the double
        // num_dec is num decimal digits, not num sig digits
        // input is volume in m3
        public double convert_volume(double metric_MPA_value, int num_dec)
        {
            const double INCH_PER_M = 1.0 / 0.0254;
            const double FOOT_PER_M = INCH_PER_M / 12.0;
            // The cube of the foot-per-metre factor, about 35.3147 ft³ per m³.
            const double FEET_PER_M3 = FOOT_PER_M * FOOT_PER_M * FOOT_PER_M;

            return mi_1_convert(metric_MPA_value, num_dec, FEET_PER_M3);
        }

        // need to pass in our value depicted as metric MPa
        // already accounts for significant digits by rounding the double
        // num_dec is num decimal digits, not num sig digits
        // input is area in m2
        public double convert_area(double metric_MPA_value, int num_dec)
        {
            const double INCH_PER_M = 1.0 / 0.0254;
            const double FOOT_PER_M = INCH_PER_M / 12.0;
            // The square of the foot-per-metre factor, about 10.7639 ft² per m².
            const double FEET_PER_M2 = FOOT_PER_M * FOOT_PER_M;

            return mi_1_convert(metric_MPA_value, num_dec, FEET_PER_M2);
        }

        // need to pass in our value depicted as metric MPa
        // already accounts for significant digits by rounding the double
        // num_dec is num decimal digits, not num sig digits
        // input is moment_of_inertia in m4
        public double convert_moment_of_inertia(double metric_MPA_value, int num_dec)
        {
            const double INCH_PER_M = 1.0 / 0.0254;
            const double FOOT_PER_M = INCH_PER_M / 12.0;
            // The fourth power of the foot-per-metre factor, about 115.862 ft⁴ per m⁴.
            const double FEET_PER_M4 = FOOT_PER_M * FOOT_PER_M * FOOT_PER_M * FOOT_PER_M;

            return mi_1_convert(metric_MPA_value, num_dec, FEET_PER_M4);
        }

        // need to pass in our value depicted as metric MPa
        // already accounts for significant digits by rounding the double
        // num_dec is num decimal digits, not num sig digits
        // input is energy in kJ
        public double convert_energy(double metric_MPA_value, int num_dec)
        {
            // One factor for all three imperial systems, so 1 kJ becomes about 737.56 in each of
            // them; metric systems return kJ unchanged.
            const double FT_LBS_PER_KJ = 737.5621493;

            return mi_1_convert(metric_MPA_value, num_dec, FT_LBS_PER_KJ);
        }

        // need to pass in our value depicted as metric MPa
        // already accounts for significant digits by rounding the double
        // num_dec is num decimal digits, not num sig digits
        // input is mass in kg
        public double convert_mass(double metric_MPA_value, int num_dec)
        {
            // 50 kg becomes about 110.231 in any imperial system; metric systems return kg
            // unchanged.
            const double POUND_PER_KG = 2.20462;

            return mi_1_convert(metric_MPA_value, num_dec, POUND_PER_KG);
        }

        // need to pass in our value depicted as metric MPa
        // already accounts for significant digits by rounding the double
        // num_dec is num decimal digits, not num sig digits
        // input is density in kg/m^3
        public double convert_density(double metric_MPA_value, int num_dec)
        {
            // Uses the seven-factor overload. The MPa system returns kg/m³ unchanged, kPa
            // multiplies by 1000 and tonnes by 0.001. The tons and ksf systems use 6.2428e-05, and
            // psf uses 0.062428, so 2000 kg/m³ becomes about 124.86 in the psf system.
            const double TONNE_PER_KG = 0.001;
            const double KPOUND_FOOT_PER_KG_METER = 6.242796057615099e-05;
            const double POUND_FOOT_PER_KG_METER = 0.06242796057615098;

            return mm2_mi5_convert(metric_MPA_value, num_dec,
                1000, TONNE_PER_KG, KPOUND_FOOT_PER_KG_METER, KPOUND_FOOT_PER_KG_METER, KPOUND_FOOT_PER_KG_METER, POUND_FOOT_PER_KG_METER, POUND_FOOT_PER_KG_METER);
        }

        // need to pass in our value depicted as metric MPa
        // already accounts for significant digits by rounding the double
        // num_dec is num decimal digits, not num sig digits
        // input is weight in N
        public double convert_weight(double metric_MPA_value, int num_dec)
        {
            // Passes straight to convert_force, so the value is scaled by the per-MN force
            // factors.
            return convert_force(metric_MPA_value, num_dec);
        }

        // need to pass in our value depicted as metric MPa
        // already accounts for significant digits by rounding the double
        // num_dec is num decimal digits, not num sig digits
        // input is force in MN
        public double convert_force(double metric_MPA_value, int num_dec)
        {
            // Multiplies MN by 1000 for kN, about 101.97 for tonnes, 112.40 for US tons, 224.81
            // for kips and 224,809 for pounds. For example, 0.5 MN in the ksf system gives 112.404
            // kips. The MPa system returns MN unchanged.
            const double TONNE_PER_MN = 101.97162129779284;
            const double US_TON_PER_MN = 112.404469408528;
            const double KIP_PER_MN = 224.808938817056;
            const double POUND_PER_MN = 224808.938817056;

            return mm2_mi5_convert(metric_MPA_value, num_dec,
                1000, TONNE_PER_MN, US_TON_PER_MN, KIP_PER_MN, POUND_PER_MN);
        }

        // need to pass in our value depicted as metric MPa
        // already accounts for significant digits by rounding the double
        // num_dec is num decimal digits, not num sig digits
        // input is MPa
        public double convert_shear_strength(double metric_MPA_value, int num_dec)
        {
            // Uses the pressure factors unchanged.
            return convert_pressure(metric_MPA_value, num_dec);
        }

        // need to pass in our value depicted as metric MPa
        // already accounts for significant digits by rounding the double
        // num_dec is num decimal digits, not num sig digits
        // input is MPa
        public double convert_pressure(double metric_MPA_value, int num_dec)
        {
            // The kPa system multiplies by 1000, so 0.25 MPa becomes 250 kPa or about 5.2214 ksf.
            // These factors are the divisors convert_to_MPA uses, so the two round-trip apart from
            // rounding.
            const double TONNE_PER_SQUARE_METER_PER_MPA = 101.97162129779284;
            const double US_TON_PER_SQUARE_FOOT_PER_MPA = 10.442716917639256;
            const double KSF_PER_MPA = 20.885433835278512;
            const double PSF_PER_MPA = 20885.433835278513;

            return mm2_mi5_convert(metric_MPA_value, num_dec,
                1000, TONNE_PER_SQUARE_METER_PER_MPA, US_TON_PER_SQUARE_FOOT_PER_MPA, KSF_PER_MPA, PSF_PER_MPA);
        }

        // need to pass in our value depicted as metric MPa
        // already accounts for significant digits by rounding the double
        // num_dec is num decimal digits, not num sig digits
        // input is unit_weight in MN/m3
        public double convert_unit_weight(double metric_MPA_value, int num_dec)
        {
            // 0.02 MN/m³ becomes 20 in the kPa system and about 127.32 lbs/ft³ in the psf system.
            // convert_to_MNm3 divides by the same factors.
            const double TONNE_PER_CUBIC_METER_PER_MN_M3 = 101.97162129779284;
            const double US_TON_PER_CUBIC_FEET_PER_MN_M3 = 3.1829401164964457;
            const double KIP_PER_CUBIC_FEET_PER_MN_M3 = 6.365880232992891;
            const double POUND_PER_CUBIC_FEET_PER_MN_M3 = 6365.880232992891;

            return mm2_mi5_convert(metric_MPA_value, num_dec,
                1000, TONNE_PER_CUBIC_METER_PER_MN_M3, US_TON_PER_CUBIC_FEET_PER_MN_M3, KIP_PER_CUBIC_FEET_PER_MN_M3, POUND_PER_CUBIC_FEET_PER_MN_M3);
        }

        // input is mass / length in kg / m
        public double convert_steelset_weight(double metric_kg_per_m_value, int num_dec)
        {
            // Metric systems return kg/m unrounded. Imperial ones multiply by pounds per kilogram
            // and by metres per foot, so 10 kg/m becomes about 6.7197 lb/ft, rounded only when
            // num_dec is not negative.
            double ret = metric_kg_per_m_value;

            if (IsMetric == false)
            {
                // kg/m / m/foot = kg / foot.  kg/foot * 2.20461million.../kg = lb
                ret = metric_kg_per_m_value * 2.204622621849 * 0.3048; // lb per foot

                if (num_dec >= 0)
                    ret = Math.Round(ret, num_dec);
            }

            return ret;
        }

        // input is stiffness in MPa/m
        public double convert_joint_stiffness(double metric_MPA_value, int num_dec)
        {
            // MPa/m has the dimensions of MN/m³, so the unit-weight factors are reused; 1 MPa/m
            // becomes about 6.3659 ksf/ft in the ksf system.
            const double TONNE_PER_CUBIC_METER_PER_MN_M3 = 101.97162129779284;
            const double US_TON_PER_CUBIC_FEET_PER_MN_M3 = 3.1829401164964457;
            const double KIP_PER_CUBIC_FEET_PER_MN_M3 = 6.365880232992891;
            const double POUND_PER_CUBIC_FEET_PER_MN_M3 = 6365.880232992891;
            double ret;

            ret = mm2_mi5_convert(metric_MPA_value, num_dec,
                1000, TONNE_PER_CUBIC_METER_PER_MN_M3, US_TON_PER_CUBIC_FEET_PER_MN_M3, KIP_PER_CUBIC_FEET_PER_MN_M3, POUND_PER_CUBIC_FEET_PER_MN_M3);

            // for kpa/m stiffness, which currently relies on pressure conversions
            if ((Unit_System == UnitSystem.LORRAVIA_METRIC_KPA) ||
                (Unit_System == UnitSystem.LORRAVIA_IMPERIAL_PSF))
            {
                // For the kPa and psf systems the scaled value is divided by 1000 after
                // mm2_mi5_convert has already rounded it.
                ret = ret / 1000.0;
            }

            return ret;
        }

        // input is force per length in MN/m
        public double convert_bond_strength(double metric_MPA_value, int num_dec)
        {
            // Multiplies MN/m by 1000 for kN/m, or by about 68.52 for kips/ft, so 0.1 MN/m becomes
            // 6.852 in the ksf system.
            const double TONNE_PER_METER_PER_MN_M = 101.97162129779284;
            const double US_TON_PER_FOOT_PER_MN_M = 34.26088227571934;
            const double KIP_PER_FOOT_PER_MN_M = 68.52176455143868;
            const double POUND_PER_FOOT_PER_MN_M = 68521.76455143868;

            return mm2_mi5_convert(metric_MPA_value, num_dec,
                1000, TONNE_PER_METER_PER_MN_M, US_TON_PER_FOOT_PER_MN_M, KIP_PER_FOOT_PER_MN_M, POUND_PER_FOOT_PER_MN_M);
        }

        // input is force per length in MN/m
        public double convert_force_per_length(double metric_MPA_value, int num_dec)
        {
            // Same factors and path as convert_bond_strength.
            const double TONNE_PER_METER_PER_MN_M = 101.97162129779284;
            const double US_TON_PER_FOOT_PER_MN_M = 34.26088227571934;
            const double KIP_PER_FOOT_PER_MN_M = 68.52176455143868;
            const double POUND_PER_FOOT_PER_MN_M = 68521.76455143868;

            return mm2_mi5_convert(metric_MPA_value, num_dec,
                1000, TONNE_PER_METER_PER_MN_M, US_TON_PER_FOOT_PER_MN_M, KIP_PER_FOOT_PER_MN_M, POUND_PER_FOOT_PER_MN_M);
        }

        // input is force per length in MN/m
        public double convert_stiffness(double metric_MPA_value, int num_dec)
        {
            // Same factors and path as convert_bond_strength, matching the force-per-length label
            // of stiffness().
            const double TONNE_PER_METER_PER_MN_M = 101.97162129779284;
            const double US_TON_PER_FOOT_PER_MN_M = 34.26088227571934;
            const double KIP_PER_FOOT_PER_MN_M = 68.52176455143868;
            const double POUND_PER_FOOT_PER_MN_M = 68521.76455143868;

            return mm2_mi5_convert(metric_MPA_value, num_dec,
                1000, TONNE_PER_METER_PER_MN_M, US_TON_PER_FOOT_PER_MN_M, KIP_PER_FOOT_PER_MN_M, POUND_PER_FOOT_PER_MN_M);
        }

        // input is velocity m/s
        public double convert_permeability(double metric_m_per_s_value, int num_dec = 10)
        {
            // conv_factor turns m/s into the chosen unit: metres, centimetres (×100) or
            // millimetres (×1000) per second, minute, hour, day, month (2,628,000 s) or year
            // (31,536,000 s). For example, 1e-5 m/s in METER_DAYS is 0.864. An unlisted choice
            // keeps a factor of 1.
            double conv_factor = 1.0;

            if (IsMetric == true)
            {
                switch (Permeability_Metric)
                {
                    case PermeabilityUnitsMetric.CENTIMETER_DAYS:
                        conv_factor = 86400.0 * 100.0;
                        break;
                    case PermeabilityUnitsMetric.CENTIMETER_HOURS:
                        conv_factor = 3600.0 * 100.0;
                        break;
                    case PermeabilityUnitsMetric.CENTIMETER_MINUTES:
                        conv_factor = 60.0 * 100.0;
                        break;
                    case PermeabilityUnitsMetric.CENTIMETER_MONTHS:
                        conv_factor = 2628000.0 * 100.0;
                        break;
                    case PermeabilityUnitsMetric.CENTIMETER_SECONDS:
                        conv_factor = 1.0 * 100.0;
                        break;
                    case PermeabilityUnitsMetric.CENTIMETER_YEARS:
                        conv_factor = 31536000.0 * 100.0;
                        break;
                    case PermeabilityUnitsMetric.METER_DAYS:
                        conv_factor = 24.0 * 60.0 * 60.0;
                        break;
                    case PermeabilityUnitsMetric.METER_HOURS:
                        conv_factor = 60.0 * 60.0;
                        break;
                    case PermeabilityUnitsMetric.METER_MINUTES:
                        conv_factor = 60.0;
                        break;
                    case PermeabilityUnitsMetric.METER_MONTHS:
                        conv_factor = 2628000.0;
                        break;
                    case PermeabilityUnitsMetric.METER_SECONDS:
                        conv_factor = 1.0;
                        break;
                    case PermeabilityUnitsMetric.METER_YEARS:
                        conv_factor = 31536000.0;
                        break;
                    case PermeabilityUnitsMetric.MILLIMETER_DAYS:
                        conv_factor = 86400.0 * 1000.0;
                        break;
                    case PermeabilityUnitsMetric.MILLIMETER_HOURS:
                        conv_factor = 3600.0 * 1000.0;
                        break;
                    case PermeabilityUnitsMetric.MILLIMETER_MINUTES:
                        conv_factor = 60.0 * 1000.0;
                        break;
                    case PermeabilityUnitsMetric.MILLIMETER_MONTHS:
                        conv_factor = 2628000.0 * 1000.0;
                        break;
                    case PermeabilityUnitsMetric.MILLIMETER_SECONDS:
                        conv_factor = 1.0 * 1000.0;
                        break;
                    case PermeabilityUnitsMetric.MILLIMETER_YEARS:
                        conv_factor = 31536000.0 * 1000.0;
                        break;
                }
            }
            else
            {
                // Each imperial factor is the length ratio times the same seconds per time unit.
                // For example, 1e-5 m/s in FEET_DAYS is 1e-5 × 3.28084 × 86400 ≈ 2.8346.
                const double feet_per_meter = 3.280839895013123;
                const double inches_per_meter = 39.37007874015748;

                switch (Permeability_Imperial)
                {
                    case PermeabilityUnitsImperial.FEET_DAYS:
                        conv_factor = (feet_per_meter * 24.0 * 60.0 * 60.0);
                        break;
                    case PermeabilityUnitsImperial.FEET_HOURS:
                        conv_factor = (feet_per_meter * 60.0 * 60.0);
                        break;
                    case PermeabilityUnitsImperial.FEET_MINUTES:
                        conv_factor = (feet_per_meter * 60.0);
                        break;
                    case PermeabilityUnitsImperial.FEET_MONTHS:
                        conv_factor = (feet_per_meter * 2628000.0);
                        break;
                    case PermeabilityUnitsImperial.FEET_SECONDS:
                        conv_factor = (feet_per_meter);
                        break;
                    case PermeabilityUnitsImperial.FEET_YEARS:
                        conv_factor = (feet_per_meter * 31536000.0);
                        break;

                    case PermeabilityUnitsImperial.INCHES_DAYS:
                        conv_factor = (inches_per_meter * 24.0 * 60.0 * 60.0);
                        break;
                    case PermeabilityUnitsImperial.INCHES_HOURS:
                        conv_factor = (inches_per_meter * 60.0 * 60.0);
                        break;
                    case PermeabilityUnitsImperial.INCHES_MINUTES:
                        conv_factor = (inches_per_meter * 60.0);
                        break;
                    case PermeabilityUnitsImperial.INCHES_MONTHS:
                        conv_factor = (inches_per_meter * 2628000.0);
                        break;
                    case PermeabilityUnitsImperial.INCHES_SECOND:
                        conv_factor = (inches_per_meter);
                        break;
                    case PermeabilityUnitsImperial.INCHES_YEARS:
                        conv_factor = (inches_per_meter * 31536000.0);
                        break;
                }
            }

            // Math.Round is always applied here, so num_dec must lie between 0 and 15 or
            // Math.Round throws; there is no negative-means-unrounded path as in the helpers.
            return Math.Round((metric_m_per_s_value * conv_factor), num_dec);
        }

        // input is 1 / pressure in 1/MPa
        public double convert_one_over_pressure(double metric_1_per_MPa_value, int num_dec = 5)
        {
            // An inverse stress scales the opposite way: multiplying 1/MPa by 0.001 gives 1/kPa,
            // so 2 per MPa becomes 0.002 per kPa. With the default num_dec of 5, any result below
            // 0.000005 rounds to 0.
            const double TON_SQUARE_METER_PER_KN = 0.001 * 9.80665;
            const double US_TON_SQUARE_FOOT_PER_MN = 0.09576051978492836;
            const double SQUARE_FOOT_PER_KIP = 0.04788025989246418;
            const double SQUARE_FOOT_PER_POUND = 4.788025989246418e-05;

            return mm2_mi5_convert(metric_1_per_MPa_value, num_dec,
                0.001, TON_SQUARE_METER_PER_KN, US_TON_SQUARE_FOOT_PER_MN, SQUARE_FOOT_PER_KIP, SQUARE_FOOT_PER_POUND);
        }

        /// <summary>
        /// Reverse of convert_pressure for a system given by the caller rather than the current
        /// one, by dividing by the same factors. For example, 500 kPa gives 0.5 MPa, and 20.885 ksf
        /// gives about 1 MPa. There is no rounding, and an unlisted system returns double.MaxValue.
        /// </summary>
        public double convert_to_MPA(UnitSystem unit_system, double value)
        {
            double ret = double.MaxValue;

            switch (unit_system)
            {
                case UnitSystem.LORRAVIA_METRIC_MPA:
                    ret = value;
                    break;
                case UnitSystem.LORRAVIA_METRIC_KPA:
                    ret = value / 1000.0;
                    break;
                case UnitSystem.LORRAVIA_METRIC_TONNES:
                    ret = value / 101.97162129779284;
                    break;
                case UnitSystem.LORRAVIA_IMPERIAL_KSF:
                    ret = value / 20.885433835278512;
                    break;
                case UnitSystem.LORRAVIA_IMPERIAL_PSF:
                    ret = value / 20885.433835278513;
                    break;
                case UnitSystem.LORRAVIA_IMPERIAL_TONS:
                    ret = value / 10.442716917639256;
                    break;
            }

            return ret;
        }

        /// <summary>
        /// Metric systems pass the value through; imperial ones divide by 3.28084, so 10 ft gives
        /// 3.048 m.
        /// </summary>
        public double convert_to_meter(UnitSystem unit_system, double value)
        {
            double ret = double.MaxValue;

            switch (unit_system)
            {
                case UnitSystem.LORRAVIA_METRIC_MPA:
                case UnitSystem.LORRAVIA_METRIC_KPA:
                case UnitSystem.LORRAVIA_METRIC_TONNES:
                    ret = value;
                    break;
                case UnitSystem.LORRAVIA_IMPERIAL_KSF:
                case UnitSystem.LORRAVIA_IMPERIAL_PSF:
                case UnitSystem.LORRAVIA_IMPERIAL_TONS:
                    ret = value / 3.280839895013123;
                    break;
            }

            return ret;
        }

        /// <summary>
        /// Reverse of convert_unit_weight for a system given by the caller. For example, 20 kN/m³
        /// in the kPa system gives 0.02 MN/m³, and 127.32 lbs/ft³ in the psf system gives about
        /// 0.02.
        /// </summary>
        public double convert_to_MNm3(UnitSystem unit_system, double value)
        {
            double ret = double.MaxValue;

            switch (unit_system)
            {
                case UnitSystem.LORRAVIA_METRIC_MPA:
                    ret = value;
                    break;
                case UnitSystem.LORRAVIA_METRIC_KPA:
                    ret = value / 1000.0;
                    break;
                case UnitSystem.LORRAVIA_METRIC_TONNES:
                    ret = value / 101.97162129779284;
                    break;
                case UnitSystem.LORRAVIA_IMPERIAL_KSF:
                    ret = value / 6.365880232992891;
                    break;
                case UnitSystem.LORRAVIA_IMPERIAL_PSF:
                    ret = value / 6365.880232992891;
                    break;
                case UnitSystem.LORRAVIA_IMPERIAL_TONS:
                    ret = value / 3.1829401164964457;
                    break;
            }

            return ret;
        }
        #endregion

        #region Helpers
        /// <summary>
        /// The metric systems return the input as is; a single factor covers the imperial ones.
        /// </summary>
        public double mi_1_convert(double metric_MPA_value,
            int num_dec, double conversion_factor_mi)
        {
            // The metric pass-through is never rounded. Imperial results are rounded to num_dec
            // decimals when num_dec is zero or more, using Math.Round's default
            // round-half-to-even, and more than 15 digits throws. A negative num_dec leaves the
            // product unrounded. A Unit_System outside the six cases returns double.MaxValue.
            double ret = double.MaxValue;

            switch (Unit_System)
            {
                case UnitSystem.LORRAVIA_METRIC_MPA:
                case UnitSystem.LORRAVIA_METRIC_KPA:
                case UnitSystem.LORRAVIA_METRIC_TONNES:
                    ret = metric_MPA_value;
                    break;
                case UnitSystem.LORRAVIA_IMPERIAL_TONS:
                case UnitSystem.LORRAVIA_IMPERIAL_KSF:
                case UnitSystem.LORRAVIA_IMPERIAL_PSF:
                    {
                        double value = metric_MPA_value * conversion_factor_mi;

                        if (num_dec >= 0)
                            ret = Math.Round(value, num_dec);
                        else
                            ret = value;
                    }
                    break;
            }

            return ret;
        }

        /// <summary>
        /// Seven-factor overload, called by convert_density. The MPa system returns the input
        /// unrounded. The kPa, tonnes, tons, ksf and psf systems multiply by factor_m_kPA,
        /// factor_m_tonnes, factor_m_tons, factor_m_ksf and factor_m_psf respectively, then round
        /// as in mi_1_convert.
        /// </summary>
        public double mm2_mi5_convert(double metric_MPA_value,
            int num_dec, double factor_m_kPA, double factor_m_tonnes, double factor_m_tons,
            double factor_m_ksf, double factor_m_ksi, double factor_m_psf, double factor_m_psi)
        {
            double ret = double.MaxValue;

            switch (Unit_System)
            {
                case UnitSystem.LORRAVIA_METRIC_MPA:
                    ret = metric_MPA_value;
                    break;
                case UnitSystem.LORRAVIA_METRIC_KPA:
                    {
                        double value = metric_MPA_value * factor_m_kPA;

                        if (num_dec >= 0)
                            ret = Math.Round(value, num_dec);
                        else
                            ret = value;
                    }
                    break;
                case UnitSystem.LORRAVIA_METRIC_TONNES:
                    {
                        double value = metric_MPA_value * factor_m_tonnes;

                        if (num_dec >= 0)
                            ret = Math.Round(value, num_dec);
                        else
                            ret = value;
                    }
                    break;
                case UnitSystem.LORRAVIA_IMPERIAL_TONS:
                    {
                        double value = metric_MPA_value * factor_m_tons;

                        if (num_dec >= 0)
                            ret = Math.Round(value, num_dec);
                        else
                            ret = value;
                    }
                    break;
                case UnitSystem.LORRAVIA_IMPERIAL_KSF:
                    {
                        double value = metric_MPA_value * factor_m_ksf;

                        if (num_dec >= 0)
                            ret = Math.Round(value, num_dec);
                        else
                            ret = value;
                    }
                    break;
                case UnitSystem.LORRAVIA_IMPERIAL_PSF:
                    {
                        double value = metric_MPA_value * factor_m_psf;

                        if (num_dec >= 0)
                            ret = Math.Round(value, num_dec);
                        else
                            ret = value;
                    }
                    break;
            }

            return ret;
        }

        /// <summary>
        /// Main per-system scaler for force- and stress-based quantities. The MPa system is the
        /// base and passes through unrounded, and each other system gets its own factor, so one
        /// call covers both families. Rounding and the double.MaxValue fallback work as in
        /// mi_1_convert. For example, convert_pressure(0.25, 3) in the ksf system gives 5.221.
        /// </summary>
        public double mm2_mi5_convert(double metric_MPA_value,
            int num_dec, double factor_m_kPA, double factor_m_tonnes, double factor_m_tons,
            double factor_m_ksf, double factor_m_psf)
        {
            double ret = double.MaxValue;

            switch (Unit_System)
            {
                case UnitSystem.LORRAVIA_METRIC_MPA:
                    ret = metric_MPA_value;
                    break;
                case UnitSystem.LORRAVIA_METRIC_KPA:
                    {
                        double value = metric_MPA_value * factor_m_kPA;

                        if (num_dec >= 0)
                            ret = Math.Round(value, num_dec);
                        else
                            ret = value;
                    }
                    break;
                case UnitSystem.LORRAVIA_METRIC_TONNES:
                    {
                        double value = metric_MPA_value * factor_m_tonnes;

                        if (num_dec >= 0)
                            ret = Math.Round(value, num_dec);
                        else
                            ret = value;
                    }
                    break;
                case UnitSystem.LORRAVIA_IMPERIAL_TONS:
                    {
                        double value = metric_MPA_value * factor_m_tons;

                        if (num_dec >= 0)
                            ret = Math.Round(value, num_dec);
                        else
                            ret = value;
                    }
                    break;
                case UnitSystem.LORRAVIA_IMPERIAL_KSF:
                    {
                        double value = metric_MPA_value * factor_m_ksf;

                        if (num_dec >= 0)
                            ret = Math.Round(value, num_dec);
                        else
                            ret = value;
                    }
                    break;
                case UnitSystem.LORRAVIA_IMPERIAL_PSF:
                    {
                        double value = metric_MPA_value * factor_m_psf;

                        if (num_dec >= 0)
                            ret = Math.Round(value, num_dec);
                        else
                            ret = value;
                    }
                    break;
            }

            return ret;
        }

        /// <summary>
        /// Static so a system can be named without an instance; any value outside the six cases
        /// gives "undefined".
        /// </summary>
        public static string GetName(UnitSystem unit_system)
        {
            string name = "undefined";

            switch (unit_system)
            {
                case UnitSystem.LORRAVIA_METRIC_TONNES:
                    name = "Metric Tonnes";
                    break;
                case UnitSystem.LORRAVIA_METRIC_MPA:
                    name = "Metric MPa";
                    break;
                case UnitSystem.LORRAVIA_METRIC_KPA:
                    name = "Metric kPa";
                    break;
                case UnitSystem.LORRAVIA_IMPERIAL_TONS:
                    name = "Imperial tons";
                    break;
                case UnitSystem.LORRAVIA_IMPERIAL_KSF:
                    name = "Imperial ksf";
                    break;
                case UnitSystem.LORRAVIA_IMPERIAL_PSF:
                    name = "Imperial psf";
                    break;
            }

            return name;
        }

        /// <summary>
        /// Static form of IsMetric that needs no instance. Membership is tested by value, not by
        /// enum order.
        /// </summary>
        public static bool IsMetricSystem(UnitSystem u)
        {
            return (u == UnitSystem.LORRAVIA_METRIC_MPA ||
                u == UnitSystem.LORRAVIA_METRIC_KPA ||
                u == UnitSystem.LORRAVIA_METRIC_TONNES);
        }
        #endregion

        #region Unit conversion methods
        /// <summary>
        /// Converts the given value in its old units to its new units.
        /// </summary>
        /// <param name="input">The value to be converted.</param>
        /// <param name="oldUnit">The units the conversion starts at.</param>
        /// <param name="newUnit">The units the conversion ends at.</param>
        /// <param name="c">The type of units being converted.</param>
        /// <param name="sig">The precision of the returned value.</param>
        /// <returns>input converted to newUnit</returns>
        public static double SpecialConversions(double input, Units oldUnit, Units newUnit, LORRAVIA.Unit.UnitType c, int sig = 3)
        {
            // Each instance converts one base unit, so p1 and p2 count how many target and source
            // units equal one base unit. Dividing by p2 takes input back to the base, and
            // multiplying by p1 moves it to newUnit. Example for PRESSURE, old kPa (p2 = 1000) and
            // new ksf (p1 = 20.885434): 100 kPa becomes 0.1 MPa, then 2.0885434, which rounds to
            // 2.089 at sig 3.
            double final = input;
            double p1 = 1;
            double p2 = 1;
            switch (c)
            {
                case LORRAVIA.Unit.UnitType.UNIT_WEIGHT:
                    // Both factors are rounded to sig*2 decimals before the ratio is taken. The
                    // default sig of 3 gives 6 decimals, but a sig above 7 pushes the digit count
                    // past Math.Round's limit of 15, which throws.
                    p1 = newUnit.convert_unit_weight(1, sig * 2);
                    p2 = oldUnit.convert_unit_weight(1, sig * 2);
                    break;
                case LORRAVIA.Unit.UnitType.PRESSURE:
                    p1 = newUnit.convert_pressure(1, sig * 2);
                    p2 = oldUnit.convert_pressure(1, sig * 2);
                    break;
                case LORRAVIA.Unit.UnitType.LENGTH:
                    // Between two metric systems both length factors are 1, because mi_1_convert
                    // passes metric values through, so only a metric and imperial switch changes a
                    // length.
                    p1 = newUnit.convert_length(1, sig * 2);
                    p2 = oldUnit.convert_length(1, sig * 2);
                    break;
                case LORRAVIA.Unit.UnitType.FORCE:
                    p1 = newUnit.convert_force(1, sig * 2);
                    p2 = oldUnit.convert_force(1, sig * 2);
                    break;
                case LORRAVIA.Unit.UnitType.AREA:
                    p1 = newUnit.convert_area(1, sig * 2);
                    p2 = oldUnit.convert_area(1, sig * 2);
                    break;
                case LORRAVIA.Unit.UnitType.MOMENT_OF_INERTIA:
                    p1 = newUnit.convert_moment_of_inertia(1, sig * 2);
                    p2 = oldUnit.convert_moment_of_inertia(1, sig * 2);
                    break;
                case LORRAVIA.Unit.UnitType.JOINT_STIFFNESS_PRESSURE_PER_LENGTH:
                    p1 = newUnit.convert_joint_stiffness(1, sig * 2);
                    p2 = oldUnit.convert_joint_stiffness(1, sig * 2);
                    break;
                case LORRAVIA.Unit.UnitType.PERMEABILITY:
                    // Each instance uses its own Permeability_* choice, so two instances with the
                    // same system but different permeability units still convert.
                    p1 = newUnit.convert_permeability(1, sig * 2);
                    p2 = oldUnit.convert_permeability(1, sig * 2);
                    break;
                case LORRAVIA.Unit.UnitType.STIFFNESS:
                    p1 = newUnit.convert_stiffness(1, sig * 2);
                    p2 = oldUnit.convert_stiffness(1, sig * 2);
                    break;
                case LORRAVIA.Unit.UnitType.VERY_SMALL_LENGTH:
                    p1 = newUnit.convert_very_small_length(1, sig * 2);
                    p2 = oldUnit.convert_very_small_length(1, sig * 2);
                    break;
                case LORRAVIA.Unit.UnitType.VERY_SMALL_AREA:
                    p1 = newUnit.convert_very_small_area(1, sig * 2);
                    p2 = oldUnit.convert_very_small_area(1, sig * 2);
                    break;
                case LORRAVIA.Unit.UnitType.BOND_STRENGTH_FORCE_PER_LENGTH:
                    p1 = newUnit.convert_bond_strength(1, sig * 2);
                    p2 = oldUnit.convert_bond_strength(1, sig * 2);
                    break;
                case LORRAVIA.Unit.UnitType.WEIGHT:
                    p1 = newUnit.convert_weight(1, sig * 2);
                    p2 = oldUnit.convert_weight(1, sig * 2);
                    break;
                case LORRAVIA.Unit.UnitType.ENERGY:
                    p1 = newUnit.convert_energy(1, sig * 2);
                    p2 = oldUnit.convert_energy(1, sig * 2);
                    break;
                case LORRAVIA.Unit.UnitType.DENSITY:
                    p1 = newUnit.convert_density(1, sig * 2);
                    p2 = oldUnit.convert_density(1, sig * 2);
                    break;
                case LORRAVIA.Unit.UnitType.MASS:
                    p1 = newUnit.convert_mass(1, sig * 2);
                    p2 = oldUnit.convert_mass(1, sig * 2);
                    break;
            }
            // A factor rounded to 0 at sig*2 decimals would make the product 0; then input is
            // returned as given, unrounded. A UnitType with no case leaves both factors at 1, so
            // the result is simply input rounded to sig.
            if (p2 * p1 != 0)
                final = Math.Round((input / p2) * p1, sig);
            return final;
        }

        /// <summary>
        /// Converts the given permeability value between the OLD and NEW units.
        /// </summary>
        /// <param name="input">The permeability value being converted.</param>
        /// <param name="oldUnit">The units the conversion starts at.</param>
        /// <param name="newUnit">The units the conversion ends at.</param>
        /// <param name="sig">The precision of the returned value.</param>
        /// <returns>input converted to newUnit</returns>
        public static double PermeabilitySpecialConversions(double input, Units oldUnit, Units newUnit, int sig = 7)
        {
            // Same ratio method as SpecialConversions but always for permeability, rounding the
            // factors to sig decimals rather than sig*2. For example, old METER_SECONDS (p2 = 1)
            // and new METER_DAYS (p1 = 86400) turn 1e-5 into 0.864.
            double final = input;
            double p1 = 1;
            double p2 = 1;

            p1 = newUnit.convert_permeability(1, sig);
            p2 = oldUnit.convert_permeability(1, sig);

            final = Math.Round((input / p2) * p1, sig);

            return final;
        }

        /// <summary>
        /// Determines time units from permeability (metric).
        /// </summary>
        /// <param name="PermeabilityUnits">The current permeability units.</param>
        /// <returns>The time units for the given permeability unit.</returns>
        public static TimeUnits metric_permeability_units_to_time(PermeabilityUnitsMetric perm_units)
        {
            // Extracts the time part of a metric permeability choice; any value outside the
            // eighteen members falls back to SECONDS.
            switch (perm_units)
            {
                case PermeabilityUnitsMetric.METER_YEARS:          return TimeUnits.YEARS;
                case PermeabilityUnitsMetric.CENTIMETER_YEARS:          return TimeUnits.YEARS;
                case PermeabilityUnitsMetric.MILLIMETER_YEARS:          return TimeUnits.YEARS;
                case PermeabilityUnitsMetric.METER_MONTHS:             return TimeUnits.MONTHS;
                case PermeabilityUnitsMetric.CENTIMETER_MONTHS:             return TimeUnits.MONTHS;
                case PermeabilityUnitsMetric.MILLIMETER_MONTHS:             return TimeUnits.MONTHS;
                case PermeabilityUnitsMetric.METER_DAYS:               return TimeUnits.DAYS;
                case PermeabilityUnitsMetric.CENTIMETER_DAYS:               return TimeUnits.DAYS;
                case PermeabilityUnitsMetric.MILLIMETER_DAYS:               return TimeUnits.DAYS;
                case PermeabilityUnitsMetric.METER_HOURS:              return TimeUnits.HOURS;
                case PermeabilityUnitsMetric.CENTIMETER_HOURS:              return TimeUnits.HOURS;
                case PermeabilityUnitsMetric.MILLIMETER_HOURS:              return TimeUnits.HOURS;
                case PermeabilityUnitsMetric.METER_MINUTES:            return TimeUnits.MINUTES;
                case PermeabilityUnitsMetric.CENTIMETER_MINUTES:            return TimeUnits.MINUTES;
                case PermeabilityUnitsMetric.MILLIMETER_MINUTES:            return TimeUnits.MINUTES;
                case PermeabilityUnitsMetric.METER_SECONDS:            return TimeUnits.SECONDS;
                case PermeabilityUnitsMetric.CENTIMETER_SECONDS:            return TimeUnits.SECONDS;
                case PermeabilityUnitsMetric.MILLIMETER_SECONDS:            return TimeUnits.SECONDS;

                default: return TimeUnits.SECONDS;
            }
        }

        /// <summary>
        /// Converts the imperial permeability units to their corresponding time units.
        /// </summary>
        /// <param name="PermeabilityUnits">Permeability units.</param>
        /// <returns>Time units corresponding to given permeability unit.</returns>
        public static TimeUnits imperial_permeability_units_to_time(PermeabilityUnitsImperial perm_units)
        {
            // Extracts the time part of an imperial choice; any value outside the twelve members
            // falls back to SECONDS.
            switch (perm_units)
            {
                case PermeabilityUnitsImperial.FEET_YEARS: return TimeUnits.YEARS;
                case PermeabilityUnitsImperial.INCHES_YEARS: return TimeUnits.YEARS;
                case PermeabilityUnitsImperial.FEET_MONTHS: return TimeUnits.MONTHS;
                case PermeabilityUnitsImperial.INCHES_MONTHS: return TimeUnits.MONTHS;
                case PermeabilityUnitsImperial.FEET_DAYS: return TimeUnits.DAYS;
                case PermeabilityUnitsImperial.INCHES_DAYS: return TimeUnits.DAYS;
                case PermeabilityUnitsImperial.FEET_HOURS: return TimeUnits.HOURS;
                case PermeabilityUnitsImperial.INCHES_HOURS: return TimeUnits.HOURS;
                case PermeabilityUnitsImperial.FEET_MINUTES: return TimeUnits.MINUTES;
                case PermeabilityUnitsImperial.INCHES_MINUTES: return TimeUnits.MINUTES;
                case PermeabilityUnitsImperial.FEET_SECONDS: return TimeUnits.SECONDS;
                case PermeabilityUnitsImperial.INCHES_SECOND: return TimeUnits.SECONDS;

                default: return TimeUnits.SECONDS;
            }
        }

        /// <summary>
        /// Converts the metric permeability units to their corresponding length unit (M,CM,MM).
        /// </summary>
        /// <param name="PermeabilityUnits">Permeability units.</param>
        /// <returns>metric Length unit corresponding to given permeability unit. (M,CM,MM)</returns>
        public static LengthUnit metric_permeability_units_to_length(PermeabilityUnitsMetric perm_units)
        {
            // Extracts the length part, M, CM or MM, of a metric choice; unlisted values fall back
            // to M.
            switch (perm_units)
            {
                case PermeabilityUnitsMetric.METER_SECONDS:    
                case PermeabilityUnitsMetric.METER_MINUTES:    
                case PermeabilityUnitsMetric.METER_HOURS:  
                case PermeabilityUnitsMetric.METER_DAYS:   
                case PermeabilityUnitsMetric.METER_MONTHS: 
                case PermeabilityUnitsMetric.METER_YEARS:          return LengthUnit.M;

                case PermeabilityUnitsMetric.CENTIMETER_SECONDS:    
                case PermeabilityUnitsMetric.CENTIMETER_MINUTES:    
                case PermeabilityUnitsMetric.CENTIMETER_HOURS:  
                case PermeabilityUnitsMetric.CENTIMETER_DAYS:   
                case PermeabilityUnitsMetric.CENTIMETER_MONTHS: 
                case PermeabilityUnitsMetric.CENTIMETER_YEARS:          return LengthUnit.CM;

                case PermeabilityUnitsMetric.MILLIMETER_SECONDS:    
                case PermeabilityUnitsMetric.MILLIMETER_MINUTES:    
                case PermeabilityUnitsMetric.MILLIMETER_HOURS:  
                case PermeabilityUnitsMetric.MILLIMETER_DAYS:   
                case PermeabilityUnitsMetric.MILLIMETER_MONTHS: 
                case PermeabilityUnitsMetric.MILLIMETER_YEARS:          return LengthUnit.MM;

                default:                   return LengthUnit.M;
            }
        }

        /// <summary>
        /// Converts the given imperial permeability units to their corresponding length units.
        /// </summary>
        /// <param name="PermeabilityUnits">Permeability units.</param>
        /// <returns>Imperial length unit corresponding to given permeability unit (FT/IN).</returns>
        public static LengthUnit imperial_permeability_units_to_length(PermeabilityUnitsImperial perm_units)
        {
            // Extracts the length part, FT or IN, of an imperial choice; unlisted values fall back
            // to FT.
            switch (perm_units)
            {
                case PermeabilityUnitsImperial.FEET_SECONDS:
                case PermeabilityUnitsImperial.FEET_MINUTES:
                case PermeabilityUnitsImperial.FEET_HOURS:
                case PermeabilityUnitsImperial.FEET_DAYS:
                case PermeabilityUnitsImperial.FEET_MONTHS:
                case PermeabilityUnitsImperial.FEET_YEARS:
                    return LengthUnit.FT;

                case PermeabilityUnitsImperial.INCHES_SECOND:
                case PermeabilityUnitsImperial.INCHES_MINUTES:
                case PermeabilityUnitsImperial.INCHES_HOURS:
                case PermeabilityUnitsImperial.INCHES_DAYS:
                case PermeabilityUnitsImperial.INCHES_MONTHS:
                case PermeabilityUnitsImperial.INCHES_YEARS:
                    return LengthUnit.IN;

                default:
                    return LengthUnit.FT;
            }
        }



        /// <summary>
        /// About time conversion factor for permeability time units ONLY.
        /// </summary>
        /// <param name="CurrentProjUnits">The target unit to base the conversion factor off of.</param>
        /// <returns>Conversion Factor of doubles.</returns>
        public static double getConvFactor_permeabilityTimeToSIBaseUnit(Units CurrentProjUnits)
        {
            // Returns the seconds in one permeability time unit. With flip false, getTimeFactor
            // inverts its per-second value, so a day-based choice gives 86400 and an hour-based
            // one 3600. CurrentProjUnits must not be null.
            TimeUnits perm_time = TimeUnits.SECONDS;

            if (CurrentProjUnits.IsMetric)
            {
                perm_time = metric_permeability_units_to_time(CurrentProjUnits.Permeability_Metric);
            }
            else // imperial
            {
                perm_time = imperial_permeability_units_to_time(CurrentProjUnits.Permeability_Imperial);
            }

            double perm_time_factor = getTimeFactor(perm_time, /* flip: */ false);

            return perm_time_factor; // already time BASE_UNIT, BUT NOT IN CURRENT PROJECT TIME BASE!!!          { SECONDS }
        }


        /// <summary>
        /// Gets the converrsion factor for permeability time to GLOBAL project time units.
        /// </summary>
        /// <param name="CurrentProjUnits">Current project units.</param>
        /// <returns>double representation of time conversion factor.</returns>
        public static double getConvFactor_GlobalToPermeabilityTimeUnits(Units CurrentProjUnits)
        {
            // Multiplies permeability time units per second by seconds per project time unit,
            // giving how many permeability time units make one project time unit. With
            // permeability in days and TimeUnit HOURS the result is (1/86400) × 3600 = 1/24.
            TimeUnits perm_time = TimeUnits.SECONDS;

            if (CurrentProjUnits.IsMetric)
            {
                perm_time = metric_permeability_units_to_time(CurrentProjUnits.Permeability_Metric);
            }
            else // imperial
            {
                perm_time = imperial_permeability_units_to_time(CurrentProjUnits.Permeability_Imperial);
            }

            double perm_time_factor = getTimeFactor(perm_time, /* flip: */ true);
            double global_time_factor = getTimeFactor(CurrentProjUnits.time_unit, false);

            return perm_time_factor * global_time_factor;
        }


        /// <summary>
        /// Gets the permeability time conversion for the units within the current project.
        /// </summary>
        /// <param name="CurrentProjUnits">Current project units.</param>
        /// <returns>Converted factor.</returns>
        public static double PermeabilitySpecialConversions_GlobalUnits(Units CurrentProjUnits, double perm_in_curr_units, bool skip_time_conv)
        {
            // When skip_time_conv is true the value comes back untouched. Otherwise it is rescaled
            // to base length per project time unit. The numerator is metres per permeability
            // length unit times base units per metre; the denominator is seconds per permeability
            // time unit times project time units per second.
            double final = perm_in_curr_units;

            if (!skip_time_conv) // time conversions are applied properly. 
            {
                if (CurrentProjUnits.IsMetric)
                {
                    TimeUnits perm_time = metric_permeability_units_to_time(CurrentProjUnits.Permeability_Metric);
                    LengthUnit perm_length = metric_permeability_units_to_length(CurrentProjUnits.Permeability_Metric);
                    double perm_time_factor = getTimeFactor(perm_time, /* flip: */ false); // gotta flip the sign for this factor coming OUT of the perm.
                    double global_time_factor = getTimeFactor(CurrentProjUnits.time_unit, /* flip: */ true); // gotta flip the sign for this factor TO THE GLOBAL TIME UNITS
                    double perm_length_factor = getLengthFactor(perm_length, /* flip: */ false);  // gotta flip the sign for this factor coming OUT of the perm.
                    double global_length_factor = getLengthFactor(LengthUnit.M, true); // final conversion still expects METERS

                    // Example: 2 cm/d with TimeUnit HOURS gives a length term of 0.01 × 1 = 0.01
                    // and a time term of 86400 × (1/3600) = 24, so the result is 2 × 0.01 / 24 ≈
                    // 0.000833 m per hour.
                    final = perm_in_curr_units * (perm_length_factor * global_length_factor) / (perm_time_factor * global_time_factor);
                }
                else // imperial
                {
                    TimeUnits perm_time = imperial_permeability_units_to_time(CurrentProjUnits.Permeability_Imperial);
                    LengthUnit perm_length = imperial_permeability_units_to_length(CurrentProjUnits.Permeability_Imperial);
                    double perm_time_factor = getTimeFactor(perm_time, /* flip: */ false); // this time is in Seconds
                    double global_time_factor = getTimeFactor(CurrentProjUnits.time_unit, /* flip: */ true); // gotta flip the sign for this factor TO THE GLOBAL TIME UNITS
                    double perm_length_factor = getLengthFactor(perm_length, /* flip: */ false); // about feet to meters.
                    double global_length_factor = getLengthFactor(LengthUnit.FT, true);

                    // Example: 12 in/d with TimeUnit DAYS gives a length term of 0.0254 × 3.28084
                    // = 1/12 and a time term of 86400 × (1/86400) = 1, so the result is 1 ft per
                    // day. The result here is in feet, not metres.
                    final = perm_in_curr_units * (perm_length_factor * global_length_factor) / (perm_time_factor * global_time_factor);
                }
            }

            return final;
        }


        /// <summary>
        /// Performs and applies all time-based conversions within these units.
        /// </summary>
        /// <param name="timestamp">The current time.</param>
        /// <param name="oldUnit">The old units of time.</param>
        /// <param name="newUnit">The new units of time.</param>
        /// <param name="sig">The precision to be returned from the conversion.</param>
        /// <returns>A time in the newUnit.</returns>
        public static double TimeConversion(double timestamp, Units oldUnit, Units newUnit, int sig = 7)
        {
            // Adds timestamp in the old unit to the Unix epoch, takes the span back and reads it
            // in the new unit. Months and years go through AddMonths and AddYears, which take
            // whole numbers, so the cast drops any fraction: 1.5 months counts as 1. The added
            // span follows calendar month and year lengths, while reading back uses fixed 30-day
            // months and 365-day years. For example, 1 month gives 31 days or about 1.033 months.
            // Results outside DateTime's range throw ArgumentOutOfRangeException.
            DateTime unixEpoch = new DateTime(1970, 1, 1,0,0,0,0);
            DateTime t1 = unixEpoch;
            switch (oldUnit.TimeUnit)
            {
                case TimeUnits.SECONDS:
                    t1 = t1.AddSeconds(timestamp);
                    break;
                case TimeUnits.MINUTES:
                    t1 = t1.AddMinutes(timestamp);
                    break;
                case TimeUnits.HOURS:
                    t1 = t1.AddHours(timestamp);
                    break;
                case TimeUnits.DAYS:
                    t1 = t1.AddDays(timestamp);
                    break;
                case TimeUnits.MONTHS:
                    t1 = t1.AddMonths((int)timestamp);
                    break;
                case TimeUnits.YEARS:
                    t1 = t1.AddYears((int)timestamp);
                    break;
            }
            // An old unit with no case leaves t1 at the epoch, so the span is zero; an unmatched
            // new unit also returns 0.
            double final_value = 0;
            TimeSpan t2 = t1.Subtract(unixEpoch);
            switch (newUnit.TimeUnit)
            {
                case TimeUnits.SECONDS:
                    final_value = t2.TotalSeconds;
                    break;
                case TimeUnits.MINUTES:
                    final_value = t2.TotalMinutes;
                    break;
                case TimeUnits.HOURS:
                    final_value = t2.TotalHours;
                    break;
                case TimeUnits.DAYS:
                    final_value = t2.TotalDays;
                    break;
                case TimeUnits.MONTHS:
                    final_value = t2.TotalDays / 30;
                    break;
                case TimeUnits.YEARS:
                    final_value = t2.TotalDays / 365;
                    break;
            }
            return final_value;
        }
        #endregion


        #region helper static static methods
        /// <summary>
        /// Maps a UnitType to the matching label from Unit, which must not be null. Only some cases
        /// pass style on, for example LENGTH_PER_TIME, MASS, PERMEABILITY, TIME, ENERGY and the
        /// mass, angle and time parts of composites. The rest use each method's own default style.
        /// UNITLESS gives an empty string, and an unlisted type gives "&lt;ERROR&gt;".
        /// </summary>
        public static string GetUnitString(LORRAVIA.Unit.UnitType TextUnitType, Units Unit, LabelLength style = LabelLength.LONG)
        {
            string changeStr = "<ERROR>";
            switch (TextUnitType)
            {
                case LORRAVIA.Unit.UnitType.AREA:
                    changeStr = Unit.area();
                    break;
                case LORRAVIA.Unit.UnitType.VERY_SMALL_AREA:
                    changeStr = Unit.very_small_area();
                    break;
                case LORRAVIA.Unit.UnitType.UNIT_WEIGHT:
                    changeStr = Unit.unit_weight();
                    break;
                case LORRAVIA.Unit.UnitType.PRESSURE:
                    changeStr = Unit.pressure();
                    break;
                case LORRAVIA.Unit.UnitType.LENGTH:
                    changeStr = Unit.length();
                    break;
                case LORRAVIA.Unit.UnitType.VERY_SMALL_LENGTH:
                    changeStr = Unit.very_small_length();
                    break;
                case LORRAVIA.Unit.UnitType.FORCE:
                    changeStr = Unit.force();
                    break;
                case LORRAVIA.Unit.UnitType.BOND_STRENGTH_FORCE_PER_LENGTH:
                    changeStr = Unit.bond_strength();
                    break;
                case LORRAVIA.Unit.UnitType.JOINT_STIFFNESS_PRESSURE_PER_LENGTH:
                    changeStr = Unit.joint_stiffness();
                    break;
                case LORRAVIA.Unit.UnitType.MOMENT_OF_INERTIA:
                    changeStr = Unit.moment_of_inertia();
                    break;
                case LORRAVIA.Unit.UnitType.LENGTH_PER_TIME:
                    changeStr = Unit.length_per_time(style);
                    break;
                case LORRAVIA.Unit.UnitType.VOLUME_PER_TIME:
                    changeStr = Unit.volume_per_time(style);
                    break;
                case LORRAVIA.Unit.UnitType.MASS:
                    changeStr = Unit.mass(style);
                    break;
                case LORRAVIA.Unit.UnitType.UNITLESS:
                    changeStr = String.Empty;
                    break;
                case LORRAVIA.Unit.UnitType.PERMEABILITY:
                    changeStr = Unit.permeability(style);
                    break;
                case LORRAVIA.Unit.UnitType.STIFFNESS:
                    changeStr = Unit.stiffness(style);
                    break;
                case LORRAVIA.Unit.UnitType.VOLUME:
                    changeStr = Unit.volume(style);
                    break;
                case LORRAVIA.Unit.UnitType.ANGLE:
                    changeStr = Unit.angle(style);
                    break;
                case LORRAVIA.Unit.UnitType.PRESSURE_PER_LENGTH:
                    changeStr = Unit.pressure() + "/" + Unit.length();
                    break;
                case LORRAVIA.Unit.UnitType.VOLUME_PER_VOLUME:
                    changeStr = Unit.volume() + "/" + Unit.volume();
                    break;
                case LORRAVIA.Unit.UnitType.INVERSE_PRESSURE:
                    changeStr = "1/" + Unit.pressure();
                    break;
                case LORRAVIA.Unit.UnitType.WEIGHT:
                    // Mass per length, for example "kg/m" with SHORT in metric, matching the kg/m
                    // input of convert_steelset_weight.
                    changeStr = Unit.mass(style) + "/" + Unit.length();
                    break;
                case LORRAVIA.Unit.UnitType.TIME:
                    changeStr = Unit.time(style);
                    break;
                case LORRAVIA.Unit.UnitType.MASS_PER_TIME:
                    changeStr = Unit.mass(style) + "/" + Unit.time(style);
                    break;
                case LORRAVIA.Unit.UnitType.ANGLE_PER_TIME:
                    changeStr = Unit.angle(style) + "/" + Unit.time(style);
                    break;
                case LORRAVIA.Unit.UnitType.ENERGY:
                    changeStr = Unit.energy(style);
                    break;
                case LORRAVIA.Unit.UnitType.PERCENT:
                    changeStr = Unit.percent(style);
                    break;
                case LORRAVIA.Unit.UnitType.NODAL_MASS:
                    changeStr = Unit.nodal_mass(style);
                    break;
                case LORRAVIA.Unit.UnitType.DENSITY:
                    changeStr = Unit.mass(style) + "/" + Unit.volume();
                    break;
                case LORRAVIA.Unit.UnitType.ACCELERATION:
                    changeStr = Unit.acceleration(style);
                    break;
            }
            return changeStr;
        }

        /// <summary>
        /// Replaces every occurrence of target_str (default "%u") in candidate with the unit label.
        /// For example, "Cohesion (%u)" becomes "Cohesion (kPa)" for PRESSURE in the kPa system.
        /// candidate must not be null, and target_str must be neither null nor empty, or
        /// String.Replace throws.
        /// </summary>
        public static string GetStringWithUnit(string candidate, LORRAVIA.Unit.UnitType TextUnitType, Units Unit, string target_str = "%u", LabelLength style = LabelLength.LONG)
        {
            string unit_str = GetUnitString(TextUnitType, Unit, style);

            return candidate.Replace(target_str, unit_str);
        }

        /// <summary>
        /// Converts between any length, mass and time combination. r, w and t are unit counts per
        /// metre, kilogram and second (flip true), each times a caller-supplied factor. Each
        /// target-to-source ratio is raised to its exponent from exp. Metres to feet with exp
        /// (1,0,0) and factors of 1 gives r1 = 1 and r2 ≈ 3.28084, so 5 m becomes 16.404 ft. For
        /// m/s to m/day, exp (1,0,-1) makes the time term (1/86400)^-1 = 86400.
        /// </summary>
        public static double GeneralConvert(double input, Tuple<LengthUnit, MassUnit, TimeUnits> original, Tuple<double, double, double> originalFactors,
            Tuple<LengthUnit, MassUnit, TimeUnits> target, Tuple<double, double, double> targetFactors,
            Tuple<int, int, int> exp)
        {
            double r1 = getLengthFactor(original.Item1, true) * originalFactors.Item1;
            double r2 = getLengthFactor(target.Item1, true) * targetFactors.Item1;
            double w1 = getMassFactor(original.Item2, true) * originalFactors.Item2;
            double w2 = getMassFactor(target.Item2, true) * targetFactors.Item2;
            double t1 = getTimeFactor(original.Item3, true) * originalFactors.Item3;
            double t2 = getTimeFactor(target.Item3, true) * targetFactors.Item3;
            return (Math.Pow((r2 / r1), exp.Item1) * Math.Pow((w2 / w1), exp.Item2) * Math.Pow(t2 / t1, exp.Item3)) * input;
        }

        /// <summary>
        /// With flip true it returns units per metre: MM 1000, CM 100, IN about 39.37, FT about
        /// 3.28084. With flip false it returns the reciprocal, metres per unit, so FT gives 0.3048.
        /// Any other LengthUnit counts as 1 either way.
        /// </summary>
        public static double getLengthFactor(LengthUnit u, bool flip)
        {
            double f = 1;
            if (u == LengthUnit.MM)
            {
                f = 1000;
            }
            else if (u == LengthUnit.CM)
            {
                f = 100;
            }
            else if (u == LengthUnit.M)
            {
                f = 1;
            }
            else if (u == LengthUnit.IN)
            {
                f = 1 / 0.0254;
            }
            else if (u == LengthUnit.FT)
            {
                f = 1 / 0.0254 / 12.0;
            }

            if (!flip)
                f = 1 / f;
            return f;
        }

        /// <summary>
        /// With flip true it returns units per kilogram (TON 0.001, POUND 2.20462); with flip false
        /// it returns the reciprocal. Any other MassUnit gives 1.
        /// </summary>
        public static double getMassFactor(MassUnit u, bool flip)
        {
            double f = 1;
            if (u == MassUnit.KG)
            {
                f = 1;
            }
            else if (u == MassUnit.TON)
            {
                f = 0.001;
            }
            else if (u == MassUnit.POUND)
            {
                f = 2.20462;
            }
            else if (u == MassUnit.KPOUND)
            {
                f = 0.0020462;
            }
            if (!flip)
                f = 1 / f;
            return f;
        }

        /// <summary>
        /// With flip true it returns units per second (MINUTES 1/60, DAYS 1/86400); with flip false
        /// it returns seconds per unit (60, 86400). Twelve months of 2,628,000 s equal one
        /// 31,536,000 s year, so month and year factors stay consistent. Any other TimeUnits value
        /// gives 1.
        /// </summary>
        public static double getTimeFactor(TimeUnits u, bool flip)
        {
            double f = 1;
            if (u == TimeUnits.SECONDS)
            {
                f = 1;
            }
            else if (u == TimeUnits.MINUTES)
            {
                f = (1 / 60.0);
            }
            else if (u == TimeUnits.HOURS)
            {
                f = (1 / 3600.0);
            }
            else if (u == TimeUnits.DAYS)
            {
                f = (1 / 86400.0);
            }
            else if (u == TimeUnits.MONTHS)
            {
                f = (1 / 2628000.0);
            }
            else if (u == TimeUnits.YEARS)
            {
                f = (1 / 31536000.0);
            }
            if (!flip)
                f = 1 / f;
            return f;
        }
        #endregion
    }
}
