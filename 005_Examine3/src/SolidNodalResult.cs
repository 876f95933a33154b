/*
 * Holds one node's solid results read from a results file and answers queries by data type.
 * GetFileContentTypeFromFileLabel maps a column header to a content type.
 * SetResultValueFromFileLabel then parses one cell of that column: it stores coordinates directly,
 * puts the joint yield flag in JointYielded, drops some columns, and hands the rest to the base
 * setResultValue under the type from GetDataTypeFromFileContentType. GetResult serves material
 * parameters from the node's material and leaves everything else to the base class. For example,
 * header "Tn" gives NORMAL_STRESS, stored as the NORMAL_STRESS data type.
 */
using System.Globalization;
using LORRAVIA;

namespace Examine3
{
    public class SolidNodalResult : PointResult
    {
        /// <summary>
        /// True if any joint at this node is currently yielded
        /// </summary>
        public bool JointYielded=false;

        public SolidNodalResult(ResultsDataTypesSettings resultsToUse) : base(resultsToUse) {}
        
        /// <summary>
        /// Returns false when the text cannot be used for that column, and true for columns that
        /// are dropped.
        /// </summary>
        public bool SetResultValueFromFileLabel(SOLID_FILE_CONTENTS fileContent, string valueLabel)
        {
            switch (fileContent)
            {
                case SOLID_FILE_CONTENTS.NODE_X:
                case SOLID_FILE_CONTENTS.NODE_Y:
                case SOLID_FILE_CONTENTS.NODE_Z:
                {
                    // Invariant culture with the float and thousands styles reads "1,234.5" as
                    // 1234.5 whatever the machine's locale. Text that parses to NaN is rejected
                    // too.
                    if (!double.TryParse(valueLabel, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out double resultValue))
                        return false;
                    if (resultValue.IsNaN())
                        return false;
                    SOLID_DATA_TYPES dataType = GetDataTypeFromFileContentType(fileContent);
                    // Coordinates are written straight into Results rather than through
                    // setResultValue.
                    Results[dataType] = resultValue;
                    break;
                }
                case SOLID_FILE_CONTENTS.JOINT_YIELDED:
                {
                    // try either a bool or an int value
                    int? intVal=null;
                    bool? boolVal = null;

                    // bool.TryParse is tried next and takes precedence, so "True" or "false" in
                    // any case work, and "1" and "0" work through the integer. Input such as "2"
                    // or "yes" returns false and leaves JointYielded unchanged.
                    if (int.TryParse(valueLabel, out int iVal))
                    {
                        intVal = iVal;
                    }
                    if (bool.TryParse(valueLabel, out bool bVal))
                    {
                        boolVal = bVal;
                    }
                    else if (intVal != null && (intVal == 0 || intVal == 1))
                    {
                        boolVal = (intVal == 1);
                    }
                    if (boolVal == null)
                        return false;
                    JointYielded = boolVal.Value;
                }
                    break;
                // Every content type not listed elsewhere falls through to here. UNDEFINED is
                // listed with the ignored columns below, so an unknown column is never written as
                // SIGMA_1.
                default:
                    // The success flag from the base setResultValue becomes this method's result.
                    SOLID_DATA_TYPES dType = GetDataTypeFromFileContentType(fileContent);
                    return setResultValue(dType, valueLabel);
                // These columns are accepted and dropped, and nothing is stored for them.
                case SOLID_FILE_CONTENTS.NODE_ID:
                case SOLID_FILE_CONTENTS.UNDEFINED:
                case SOLID_FILE_CONTENTS.UNKNOWN_X:
                case SOLID_FILE_CONTENTS.UNKNOWN_Y:
                case SOLID_FILE_CONTENTS.UNKNOWN_Z:
                case SOLID_FILE_CONTENTS.NODE_YIELDED:
                case SOLID_FILE_CONTENTS.NORMAL_VECTOR_X:
                case SOLID_FILE_CONTENTS.NORMAL_VECTOR_Y:
                case SOLID_FILE_CONTENTS.NORMAL_VECTOR_Z:
                    return true;
            }

            // Reached after a coordinate or a joint yield value has been stored.
            return true;
        }

        public bool GetBoolResult(ulong dataType)
        {
            // The ulong is cast numerically, so it must hold a SOLID_DATA_TYPES value.
            return GetBoolResult((SOLID_DATA_TYPES)dataType);
        }

        public bool GetBoolResult(SOLID_DATA_TYPES dataType)
        {
            // Only JOINT_YIELDED can answer true, and any other type gives false whatever the
            // flag.
            return dataType == SOLID_DATA_TYPES.JOINT_YIELDED && JointYielded;
        }

        /// <summary>
        /// Material parameters come from _pointMaterial, matched on model type. PoissonsRatio and
        /// YoungsModulus need isotropic stiffness. IntactCompressiveStrength, MbParameter and
        /// SParameter need HoekBrownStrength, and AParameter needs GeneralizedHoekBrownStrength.
        /// Cohesion, FrictionAngle and TensileStrength need Mohr-Coulomb. With no material or
        /// another model the case breaks to NaN, so PEAK_COHESION on a Hoek-Brown material gives
        /// NaN. Other types go to the base class.
        /// </summary>
        public override double GetResult(SOLID_DATA_TYPES dataType)
        {
            switch(dataType)
            {
                case SOLID_DATA_TYPES.POISSON_RATIO:
                    if (_pointMaterial?.Stiffness is IsotropicStiffness iso)
                        return iso.PoissonsRatio;
                    break;
                case SOLID_DATA_TYPES.YOUNGS_MODULUS:
                    if (_pointMaterial?.Stiffness is IsotropicStiffness is0)
                        return is0.YoungsModulus;
                    break;
                case SOLID_DATA_TYPES.COMPRESSIVE_STRENGTH:
                    if (_pointMaterial?.Strength is HoekBrownStrength hb)
                        return hb.IntactCompressiveStrength;
                    break;
                case SOLID_DATA_TYPES.MB_PARAM:
                    if (_pointMaterial?.Strength is HoekBrownStrength hb1)
                        return hb1.MbParameter;
                    break;
                case SOLID_DATA_TYPES.S_PARAM:
                    if (_pointMaterial?.Strength is HoekBrownStrength hb2)
                        return hb2.SParameter;
                    break;
                case SOLID_DATA_TYPES.A_PARAM:
                    if (_pointMaterial?.Strength is GeneralizedHoekBrownStrength gb1)
                        return gb1.AParameter;
                    break;
                case SOLID_DATA_TYPES.PEAK_COHESION:
                    if (_pointMaterial?.Strength is MohrCoulombStrength mc1)
                        return mc1.Cohesion;
                    break;
                case SOLID_DATA_TYPES.PEAK_FRICTION_ANGLE:
                    if (_pointMaterial?.Strength is MohrCoulombStrength mc2)
                        return mc2.FrictionAngle;
                    break;
                case SOLID_DATA_TYPES.PEAK_TENSILE_STRENGTH:
                    if (_pointMaterial?.Strength is MohrCoulombStrength mc0)
                        return mc0.TensileStrength;
                    break;
                default:
                    return base.GetResult(dataType);
            }
            return double.NaN;
        }

        /// <summary>
        /// Node coordinates map to LOC_X, LOC_Y and LOC_Z, and every other listed content maps to
        /// the data type of the same name. Anything else, including NODE_ID and the normal vector
        /// columns, falls back to SIGMA_1, so callers must screen those out first.
        /// </summary>
        public static SOLID_DATA_TYPES GetDataTypeFromFileContentType(SOLID_FILE_CONTENTS fileContentType)
        { 
            switch (fileContentType)
            {
                case SOLID_FILE_CONTENTS.NODE_X:
                    return SOLID_DATA_TYPES.LOC_X;
                case SOLID_FILE_CONTENTS.NODE_Y:
                    return SOLID_DATA_TYPES.LOC_Y;
                case SOLID_FILE_CONTENTS.NODE_Z:
                    return SOLID_DATA_TYPES.LOC_Z;
                case SOLID_FILE_CONTENTS.DISPLACEMENT_X:
                    return SOLID_DATA_TYPES.DISPLACEMENT_X;
                case SOLID_FILE_CONTENTS.DISPLACEMENT_Y:
                    return SOLID_DATA_TYPES.DISPLACEMENT_Y;
                case SOLID_FILE_CONTENTS.DISPLACEMENT_Z:
                    return SOLID_DATA_TYPES.DISPLACEMENT_Z;
                case SOLID_FILE_CONTENTS.SIGMA_XX:
                    return SOLID_DATA_TYPES.SIGMA_XX;
                case SOLID_FILE_CONTENTS.SIGMA_YY:
                    return SOLID_DATA_TYPES.SIGMA_YY;
                case SOLID_FILE_CONTENTS.SIGMA_ZZ:
                    return SOLID_DATA_TYPES.SIGMA_ZZ;
                case SOLID_FILE_CONTENTS.SIGMA_XY:
                    return SOLID_DATA_TYPES.SIGMA_XY;
                case SOLID_FILE_CONTENTS.SIGMA_YZ:
                    return SOLID_DATA_TYPES.SIGMA_YZ;
                case SOLID_FILE_CONTENTS.SIGMA_XZ:
                    return SOLID_DATA_TYPES.SIGMA_XZ;
                case SOLID_FILE_CONTENTS.SIGMA_1:
                    return SOLID_DATA_TYPES.SIGMA_1;
                case SOLID_FILE_CONTENTS.SIGMA_2:
                    return SOLID_DATA_TYPES.SIGMA_2;
                case SOLID_FILE_CONTENTS.SIGMA_3:
                    return SOLID_DATA_TYPES.SIGMA_3;
                case SOLID_FILE_CONTENTS.JOINT_YIELDED:
                    return SOLID_DATA_TYPES.JOINT_YIELDED;
                case SOLID_FILE_CONTENTS.NORMAL_DISPLACEMENT:
                    return SOLID_DATA_TYPES.NORMAL_DISPLACEMENT;
                case SOLID_FILE_CONTENTS.TANGENTIAL_DISPLACEMENT:
                    return SOLID_DATA_TYPES.TANGENTIAL_DISPLACEMENT;
                case SOLID_FILE_CONTENTS.NORMAL_STRESS:
                    return SOLID_DATA_TYPES.NORMAL_STRESS;
                case SOLID_FILE_CONTENTS.SHEAR_STRESS:
                    return SOLID_DATA_TYPES.SHEAR_STRESS;
                case SOLID_FILE_CONTENTS.SLIP_TENDENCY:
                    return SOLID_DATA_TYPES.SLIP_TENDENCY;
                case SOLID_FILE_CONTENTS.DILATION_TENDENCY:
                    return SOLID_DATA_TYPES.DILATION_TENDENCY;
                default:
                    return SOLID_DATA_TYPES.SIGMA_1;
            }
        }

        /// <summary>
        /// Matching is exact and case-sensitive: "S1" gives SIGMA_1, but "s1" or " S1" gives
        /// UNDEFINED. "Yielded" maps to node yield, which is dropped, while "Joint_Yield" maps to
        /// the joint flag.
        /// </summary>
        public static SOLID_FILE_CONTENTS GetFileContentTypeFromFileLabel(string fileLabel)
        {
            switch (fileLabel)
            {
                case "ID":
                    return SOLID_FILE_CONTENTS.NODE_ID;
                case "X":
                    return SOLID_FILE_CONTENTS.NODE_X;
                case "Y":
                    return SOLID_FILE_CONTENTS.NODE_Y;
                case "Z":
                    return SOLID_FILE_CONTENTS.NODE_Z;
                case "Ux":
                    return SOLID_FILE_CONTENTS.DISPLACEMENT_X;
                case "Uy":
                    return SOLID_FILE_CONTENTS.DISPLACEMENT_Y;
                case "Uz":
                    return SOLID_FILE_CONTENTS.DISPLACEMENT_Z;
                case "DDx":
                    return SOLID_FILE_CONTENTS.UNKNOWN_X;
                case "DDy":
                    return SOLID_FILE_CONTENTS.UNKNOWN_Y;
                case "DDz":
                    return SOLID_FILE_CONTENTS.UNKNOWN_Z;
                case "Sx":
                    return SOLID_FILE_CONTENTS.SIGMA_XX;
                case "Sy":
                    return SOLID_FILE_CONTENTS.SIGMA_YY;
                case "Sz":
                    return SOLID_FILE_CONTENTS.SIGMA_ZZ;
                case "Sxy":
                    return SOLID_FILE_CONTENTS.SIGMA_XY;
                case "Syz":
                    return SOLID_FILE_CONTENTS.SIGMA_YZ;
                case "Sxz":
                    return SOLID_FILE_CONTENTS.SIGMA_XZ;
                case "S1":
                    return SOLID_FILE_CONTENTS.SIGMA_1;
                case "S2":
                    return SOLID_FILE_CONTENTS.SIGMA_2;
                case "S3":
                    return SOLID_FILE_CONTENTS.SIGMA_3;
                case "Yielded":
                    return SOLID_FILE_CONTENTS.NODE_YIELDED;
                case "nx":
                    return SOLID_FILE_CONTENTS.NORMAL_VECTOR_X;
                case "ny":
                    return SOLID_FILE_CONTENTS.NORMAL_VECTOR_Y;
                case "nz":
                    return SOLID_FILE_CONTENTS.NORMAL_VECTOR_Z;
                case "Joint_Yield":
                    return SOLID_FILE_CONTENTS.JOINT_YIELDED;
                case "Un":
                    return SOLID_FILE_CONTENTS.NORMAL_DISPLACEMENT;
                case "Ut":
                    return SOLID_FILE_CONTENTS.TANGENTIAL_DISPLACEMENT;
                case "Tn":
                    return SOLID_FILE_CONTENTS.NORMAL_STRESS;
                case "Tt":
                    return SOLID_FILE_CONTENTS.SHEAR_STRESS;
                case "SlipTendency":
                    return SOLID_FILE_CONTENTS.SLIP_TENDENCY;
                case "Dilate_Tendency":
                    return SOLID_FILE_CONTENTS.DILATION_TENDENCY;
                default:
                    return SOLID_FILE_CONTENTS.UNDEFINED;
            }
        }
    }
}
