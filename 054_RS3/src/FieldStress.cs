/*
 * Holds a field stress definition that always carries both a gravity and a constant variant, with
 * StressType choosing which one is active and exposed. Copy, default, unit conversion and XML
 * methods act on both variants together, so switching the type never loses the other variant's
 * values. GetRS2TextFromRS3Settings converts the active variant into the plane of a section at a
 * given trend through interop converters and writes the results as a space-separated number string
 * in a fixed order. getTextForRS2 writes the stored values in the same layout with no conversion.
 * FieldStressSource is the shared base the two variants implement.
 */
using LORRAVIA;
using devDept.Geometry;
using System.ComponentModel;
using System;
using System.Xml.Linq;

namespace RS3
{
    /// <summary>
    /// Both variant objects exist from construction on and are replaced only by copyFrom or the
    /// copy constructor, so the getters never see null fields.
    /// </summary>
    public class FieldStress : PropertyChangedRaiser, IXMLConvertible
    {
        /// <summary>
        /// The integer values are what gets saved to XML and used as the leading flag in the
        /// non-custom RS2 string.
        /// </summary>
        public enum FieldStressType
        {
            [Description("Constant")]
            FIELD_STRESS_CONSTANT = 0,
            [Description("Gravity")]
            FIELD_STRESS_GRAVITY = 1
        }

        /// <summary>
        /// Starts as FIELD_STRESS_CONSTANT, value 0, until restoreDefaults switches it to gravity.
        /// </summary>
        private FieldStressType _stressType;
        private GravityFieldStress _gravityStress;
        private ConstantFieldStress _constantStress;

        // Constructor
        // Creates two stress types
        public FieldStress()
        {
            // Both variants start with their own constructor values; restoreDefaults is needed for
            // unit-based defaults.
            _gravityStress = new GravityFieldStress();
            _constantStress = new ConstantFieldStress();
        }

        // Constructor
        // Copies input and creates a new copy
        public FieldStress(FieldStress other)
        {
            // Copies the type and gives this object its own new variant instances filled from the
            // other's, rather than sharing them.
            _stressType = other._stressType;
            _gravityStress = new GravityFieldStress();
            _gravityStress.copyFrom(other._gravityStress);
            _constantStress = new ConstantFieldStress();
            _constantStress.copyFrom(other._constantStress);
        }

        /// <summary>
        /// Replaces both variant instances, so references previously taken from GravityStress,
        /// ConstantStress or StressSource no longer point at this object's data.
        /// </summary>
        public void copyFrom(FieldStress other)
        {
            _stressType = other._stressType;
            _gravityStress = new GravityFieldStress();
            _gravityStress.copyFrom(other._gravityStress);
            _constantStress = new ConstantFieldStress();
            _constantStress.copyFrom(other._constantStress);
        }

        // Default values for the stress type
        public void restoreDefaults(Units units)
        {
            // Make gravity the default
            _stressType = FieldStressType.FIELD_STRESS_GRAVITY;
            // Both variants are reset even though only gravity is active, so switching type later
            // shows defaults too.
            _gravityStress.restoreDefaults(units);
            _constantStress.restoreDefaults(units);
        }

        // Restore defaults for values dependent on units ie. lengths and Vertical stress are specified with units
        public void restoreDefaults_unitDependentValues(Units units)
        {
            // Leaves StressType untouched and resets only the two variants.
            _gravityStress.restoreDefaults(units);
            _constantStress.restoreDefaults(units);
        }

        // Converts from an inputted unit to a current unit
        public void ConvertToUnit(Units oldUnit, Units newUnit)
        {
            // Converts both variants, keeping the inactive one consistent with the new units.
            _gravityStress.ConvertToUnit(oldUnit, newUnit);
            _constantStress.ConvertToUnit(oldUnit, newUnit);
        }

        public FieldStressType StressType
        {
            get { return _stressType; }
            // Raising changes for the dependent properties lets bindings refresh, since
            // GravityStress, ConstantStress and StressSource all depend on the type.
            set
            {
                // Setting the same value again raises no events.
                if (_stressType != value)
                {
                    FieldStressType oldValue = _stressType;
                    _stressType = value;
                    RaisePropertyChanged(nameof(StressType), oldValue, value);
                    RaisePropertyChanged(nameof(GravityStress));
                    RaisePropertyChanged(nameof(ConstantStress));
                    RaisePropertyChanged(nameof(StressSource));
                }
            }
        }

        // If the type is gravity, the gravity stress ratios are viewed and modified
        public GravityFieldStress GravityStress
        {
            // Returns null while the constant type is active, so callers must check the type or
            // null before use.
            get
            {
                GravityFieldStress returnValue = null;
                if (_stressType == FieldStressType.FIELD_STRESS_GRAVITY)
                {
                    returnValue = _gravityStress;
                }
                return returnValue;
            }
        }

        // If the type is constant, the constant field stresses are viewed and modified
        public ConstantFieldStress ConstantStress
        {
            // Returns null while the gravity type is active.
            get
            {
                ConstantFieldStress returnValue = null;
                if (_stressType == FieldStressType.FIELD_STRESS_CONSTANT)
                {
                    returnValue = _constantStress;
                }
                return returnValue;
            }
        }

        // Allows stress type to be displayed if its type is gravity or constant stress
        [Xceed.Wpf.Toolkit.PropertyGrid.Attributes.ExpandableObject]
        public FieldStressSource StressSource
        {
            // Falls back to the constant variant for any type other than gravity, so it never
            // returns null.
            get
            {
                FieldStressSource baseValue = _constantStress;
                if (_stressType == FieldStressType.FIELD_STRESS_GRAVITY)
                {
                    baseValue = _gravityStress;
                }
                return baseValue;
            }
        }

        #region XMLString

        public void fromXML(LORRAVIA.XObjectElement xElement, LORRAVIA.XDocumentWithMetadata xDoc)
        {
            // The type is read before the children; child elements are read by the same names
            // toXML writes.
            _stressType = (FieldStressType)xElement.Item("StressType", (int)_stressType);
            _gravityStress.fromXML(xElement.ObjectElement("GravityStress"), xDoc);
            _constantStress.fromXML(xElement.ObjectElement("ConstantStress"), xDoc);
        }

        public LORRAVIA.XObjectElement toXML(LORRAVIA.XObjectElement xElement, LORRAVIA.XDocumentWithMetadata xDoc)
        {
            // Writes the type as its integer value, then each variant as a named child element.
            xElement.Item("StressType", (int)_stressType);
            xElement.Add(_gravityStress.toXML(new XObjectElement("GravityStress", _gravityStress.GetType()), xDoc));
            xElement.Add(_constantStress.toXML(new XObjectElement("ConstantStress", _constantStress.GetType()), xDoc));
            return xElement;
        }

        #endregion XMLString

        // Generate the stress string properly formatted for RS2

        // Given the plane trend create the proper format to send to RS2
        public string GetRS2TextFromRS3Settings(double plane_trend,
            out bool isRS2SectionAligned, bool isForCustomFieldStress = false)
        {
            isRS2SectionAligned = false;
            // Builds an axis change that maps X, Z and Y onto the section's axes, which swaps the
            // Y and Z directions.
            Transformation t_axis = new Transformation(Point3D.Origin, Vector3D.AxisX, Vector3D.AxisZ, Vector3D.AxisY);
            Transformation t_rotate = new Transformation();
            // Rotates about Z by 90 minus the trend, converted to radians; a trend of 30 degrees
            // gives 60 degrees, about 1.047 radians.
            t_rotate.Rotation(((90.0 - plane_trend) * Math.PI) / 180, Vector3D.AxisZ);

            // The axis swap is applied first and the rotation second, giving the section
            // orientation matrix.
            Transformation matrix = t_rotate * t_axis;
            var M = matrix.Matrix;

            // Stays empty on the early returns below, which are the only way an empty result comes
            // back.
            String fieldStressForRS2 = "";

            // All outputs start at zero, so values a branch does not set are written as 0.
            double sigma1 = 0;
            double Sigma3 = 0;
            double sigma2 = 0;
            double sigmaAngle = 0;
            double SigmaH1 = 0;
            double SigmaH2 = 0;
            double SigmaH1LockedIn = 0, SigmaH2LockedIn = 0;
            double SigmaH1K1a = 0, SigmaH1K1b = 0, SigmaH1K1c = 0; //these parameters are required if the stress is custom
            double SigmaH2K2a = 0, SigmaH2K2b = 0, SigmaH2K2c = 0;

            if (_stressType == FieldStressType.FIELD_STRESS_CONSTANT)
            {
                RS3_FieldStressConvertToRS2_Interop.BCConstantStressTypeToRS2InterOp convert = new RS3_FieldStressConvertToRS2_Interop.BCConstantStressTypeToRS2InterOp();
                var RS3_sigma1_orien = ConstantStress.Sigma1Orientation.toVector();
                var RS3_sigma3_orien = ConstantStress.Sigma3Orientation.toVector();
                // The matrix is passed column by column, first column M[0,0], M[1,0], M[2,0].
                convert.SetRS2PlaneOrientationMatrix(M[0, 0], M[1, 0], M[2, 0],
                                                     M[0, 1], M[1, 1], M[2, 1],
                                                     M[0, 2], M[1, 2], M[2, 2]);
                convert.SetRS3Stresses(ConstantStress.Sigma1, ConstantStress.Sigma2, ConstantStress.Sigma3);
                convert.SetRS3StressUnitVectors(RS3_sigma1_orien.X, RS3_sigma1_orien.Y, RS3_sigma1_orien.Z,
                                                RS3_sigma3_orien.X, RS3_sigma3_orien.Y, RS3_sigma3_orien.Z);

                // The converter fills the principal stresses and angle for the section and reports
                // whether the stress lines up with the section.
                isRS2SectionAligned = convert.GetRS2(ref sigma1, ref Sigma3, ref sigma2, ref sigmaAngle);

                // The custom path still writes the converted constant values and copies the
                // gravity values unconverted.
                if (isForCustomFieldStress)
                {
                    SigmaH1 = _gravityStress.SigmaH1K1;
                    SigmaH2 = _gravityStress.SigmaH2K2;
                    SigmaH1LockedIn = _gravityStress.SigmaH1LockedIn;
                    SigmaH2LockedIn = _gravityStress.SigmaH2LockedIn;
                    SigmaH1K1a = _gravityStress.SigmaH1K1a;
                    SigmaH1K1b = _gravityStress.SigmaH1K1b;
                    SigmaH1K1c = _gravityStress.SigmaH1K1c;
                    SigmaH2K2a = _gravityStress.SigmaH2K2a;
                    SigmaH2K2b = _gravityStress.SigmaH2K2b;
                    SigmaH2K2c = _gravityStress.SigmaH2K2c;
                }
                else if (!isRS2SectionAligned)
                {
                    // Without custom mode a misaligned stress yields no text, with
                    // isRS2SectionAligned false.
                    return fieldStressForRS2;
                }

            }
            else if (_stressType == FieldStressType.FIELD_STRESS_GRAVITY)
            {
                // GravityStress is non-null here because this branch runs only for the gravity
                // type.
                RS3_FieldStressConvertToRS2_Interop.BCGravityStressTypeToRS2InterOp convert = new RS3_FieldStressConvertToRS2_Interop.BCGravityStressTypeToRS2InterOp();
                var RS3_SigmaH_orien = GravityStress.SigmaH1Orientation.toVector();
                var RS3_vertical_orien = GravityStress.VerticalStressOrientation.toVector();
                convert.SetRS2PlaneOrientationMatrix(M[0, 0], M[1, 0], M[2, 0],
                                                     M[0, 1], M[1, 1], M[2, 1],
                                                     M[0, 2], M[1, 2], M[2, 2]);
                convert.SetRS3Stresses(GravityStress.K0Condition, GravityStress.SigmaH1K1, GravityStress.SigmaH2K2, GravityStress.SigmaH1LockedIn, GravityStress.SigmaH2LockedIn,
                    GravityStress.UseNonlinearVariableStressRatio, GravityStress.SigmaH1K1a, GravityStress.SigmaH1K1b, GravityStress.SigmaH1K1c,
                    GravityStress.SigmaH2K2a, GravityStress.SigmaH2K2b, GravityStress.SigmaH2K2c);
                convert.SetRS3StressUnitVectors(RS3_SigmaH_orien.X, RS3_SigmaH_orien.Y, RS3_SigmaH_orien.Z,
                                                RS3_vertical_orien.X, RS3_vertical_orien.Y, RS3_vertical_orien.Z);
                // Fills the horizontal stresses, locked-in values and nonlinear ratio coefficients
                // for the section and returns the alignment flag.
                isRS2SectionAligned = convert.GetRS2(ref SigmaH1, ref SigmaH2, ref SigmaH1LockedIn, ref SigmaH2LockedIn,
                                                     ref SigmaH1K1a, ref SigmaH1K1b, ref SigmaH1K1c,
                                                     ref SigmaH2K2a, ref SigmaH2K2b, ref SigmaH2K2c);

                // In custom mode the constant stresses are copied raw and sigmaAngle stays 0.
                if (isForCustomFieldStress)
                {
                    sigma1 = _constantStress.Sigma1;
                    Sigma3 = _constantStress.Sigma3;
                    sigma2 = _constantStress.Sigma2;

                    // When aligned, the nonlinear setting decides which group of converted values
                    // is replaced by the raw stored values.
                    if (isRS2SectionAligned)
                    {
                        if (GravityStress.UseNonlinearVariableStressRatio)
                        {
                            SigmaH1 = GravityStress.SigmaH1K1;
                            SigmaH2 = GravityStress.SigmaH2K2;
                        }
                        else
                        {
                            SigmaH1K1a = _gravityStress.SigmaH1K1a;
                            SigmaH1K1b = _gravityStress.SigmaH1K1b;
                            SigmaH1K1c = _gravityStress.SigmaH1K1c;
                            SigmaH2K2a = _gravityStress.SigmaH2K2a;
                            SigmaH2K2b = _gravityStress.SigmaH2K2b;
                            SigmaH2K2c = _gravityStress.SigmaH2K2c;
                        }
                    }
                }
                else if (!isRS2SectionAligned)
                {
                    // A misaligned gravity stress outside custom mode also returns empty text.
                    return fieldStressForRS2;
                }
            }

            //creating the string that is sent to RS2 from RS3
            //don't change this ordering ... RS3_RS2Interop performs the read
            if (isForCustomFieldStress)
            {
                // Sixteen values with a trailing space: sigma1, Sigma3, sigma2, angle, ground
                // elevation, unit weight, two horizontal stresses, two locked-in values, then
                // three coefficients for each horizontal direction.
                fieldStressForRS2 = sigma1 + " " + Sigma3 + " " + sigma2 + " " + sigmaAngle + " " + _gravityStress.GroundSurfaceElevation + " " + _gravityStress.OverburdenUnitWeight + " " +
                    SigmaH1 + " " + SigmaH2 + " " + SigmaH1LockedIn + " " + SigmaH2LockedIn + " " +
                    SigmaH1K1a + " " + SigmaH1K1b + " " + SigmaH1K1c + " " + SigmaH2K2a + " " + SigmaH2K2b + " " + SigmaH2K2c + " " //these parameters are required if the stress is custom
                    ;
            }
            else
            {
                // Twenty-three values: a 0 or 1 type flag, the same ten leading values as the
                // custom string, three literal zeros, three 0 or 1 flags for actual ground
                // surface, effective stress ratio and nonlinear ratio, then the six coefficients.
                // If the type is neither enum value, both branches are skipped and the
                // zero-initialised values are written.
                fieldStressForRS2 = (_stressType == FieldStressType.FIELD_STRESS_CONSTANT ? 0 : 1) + " " + sigma1 + " " + Sigma3 + " " + sigma2 + " " + sigmaAngle + " " + _gravityStress.GroundSurfaceElevation
                        + " " + _gravityStress.OverburdenUnitWeight + " " +
                    SigmaH1 + " " + SigmaH2 + " " + SigmaH1LockedIn + " " + SigmaH2LockedIn + " " +
                    0 + " " + 0 + " " + 0 + " " +
                    (_gravityStress.UseActualGroundSurface ? 1 : 0) + " " + (_gravityStress.UseEffectiveStressRatio ? 1 : 0) + " " +
                    (_gravityStress.UseNonlinearVariableStressRatio ? 1 : 0) + " " + SigmaH1K1a + " " + SigmaH1K1b + " " + SigmaH1K1c + " " + SigmaH2K2a + " " + SigmaH2K2b + " " + SigmaH2K2c + " " //these parameters are required if the stress is custom
                    ;
            }

            return fieldStressForRS2;
        }

        #region Templetized
        /// <summary>
        /// Uses the same sixteen-value layout as the custom string but writes the stored values of
        /// both variants directly, with no orientation conversion and whatever the active type.
        /// </summary>
        public string getTextForRS2()
        {
            return _constantStress.Sigma1 + " " + _constantStress.Sigma3 + " " + _constantStress.Sigma2 + " " + 0 + " " + _gravityStress.GroundSurfaceElevation + " " + _gravityStress.OverburdenUnitWeight + " " + //4th term is unused
                _gravityStress.SigmaH1K1 + " " + _gravityStress.SigmaH2K2 + " " + _gravityStress.SigmaH1LockedIn + " " + _gravityStress.SigmaH2LockedIn + " " +
                _gravityStress.SigmaH1K1a + " " + _gravityStress.SigmaH1K1b + " " + _gravityStress.SigmaH1K1c + " " + _gravityStress.SigmaH2K2a + " " + _gravityStress.SigmaH2K2b + " " + _gravityStress.SigmaH2K2c + " " //these parameters are required if the stress is custom
                ;
        }
        #endregion Templetized
    }

    /// <summary>
    /// Common base of the gravity and constant variants, letting StressSource return either through
    /// one type.
    /// </summary>
    public abstract class FieldStressSource : PropertyChangedRaiser, IXMLConvertible
    {
        public abstract void copyFrom(FieldStressSource other);
        public abstract void restoreDefaults(Units units);
        /// <summary>
        /// Does nothing unless a variant overrides it.
        /// </summary>
        public virtual void ConvertToUnit(Units oldUnit, Units newUnit) { }
        #region XMLString

        public abstract void fromXML(LORRAVIA.XObjectElement xElement, LORRAVIA.XDocumentWithMetadata xDoc);

        public abstract LORRAVIA.XObjectElement toXML(LORRAVIA.XObjectElement xElement, LORRAVIA.XDocumentWithMetadata xDoc);

        #endregion XMLString
        /// <summary>
        /// Each variant supplies its own orthogonality check.
        /// </summary>
        public abstract bool ValidateOrthogonality();
    }
}
