using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using devDept.Geometry;
using LORRAVIA;

namespace Examine3
{
    /// <summary>
    /// Per-point result values plus the derived stress and displacement measures computed from
    /// them.
    /// </summary>
    public abstract class PointResult : IResultHolder
    {
        protected ResultsDataTypesSettings _resultsToUse;

        protected MaterialData _pointMaterial;
        public MaterialData PointMaterial
        {
            get { return _pointMaterial; }
        }
        //Results here are just the floats - queries will be accessed most of the time
        public Dictionary<SOLID_DATA_TYPES, double> Results = new Dictionary<SOLID_DATA_TYPES, double>();

        public Dictionary<ulong, double> UserDataValue = new Dictionary<ulong, double>();

        protected PointResult(ResultsDataTypesSettings resultToUse)
        {
            _resultsToUse = resultToUse;
        }

        protected List<ulong> getDeletedIDs()
        {
            return ResultsSolidsForStage.UserDataIncludingOldIDs;
        }

        public void SetNewMaterial(MaterialData newMaterial) { _pointMaterial = newMaterial; }

        /// <summary>
        /// Parses one value for a data type. Returns false only for text that is neither a number
        /// nor "nan"; types not in use and NaN values are skipped but still count as success.
        /// </summary>
        protected bool setResultValue(SOLID_DATA_TYPES dataType, string valueLabel)
        {
            if (_resultsToUse.TypesToUse.Contains(dataType))
            {
                double value;
                if (double.TryParse(valueLabel, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out value))
                {
                    if (!value.IsNaN())
                    {
                        Results[dataType] = value;
                    }
                }
                else
                {
                    if (valueLabel != "nan")
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// The ulong ID is cast straight to the enum, so user data IDs beyond the solid types reach
        /// the UserDataValue lookup below.
        /// </summary>
        public double GetResult(ulong dataType)
        {
            return GetResult((SOLID_DATA_TYPES)dataType);
        }
        /// <summary>
        /// Lookup order is stored results, then user data by ID; anything else, deleted IDs
        /// included, gives NaN.
        /// </summary>
        public virtual double GetResult(SOLID_DATA_TYPES dataType)
        {
            double rval;
            if (Results.TryGetValue(dataType, out rval))
            {
                return rval;
            }
            //"optimize" the common case - they're generally well enough away from being nan/inf that checking nan first
            //doesn't affect speed
            else if (UserDataValue.TryGetValue((ulong)dataType, out rval))
            {
                return rval;
            }
            //Deleted ID check
            else if (getDeletedIDs().Count != 0 && getDeletedIDs().Contains((ulong)dataType))
            {
                //NOTE! This data type was deleted, but we still want to be able to look it up if requested
                //    (eg, we color solids by deleted results, and it lets us plot them, etc)

                //UPDATE: we don't actually save our user data to file on deletion, so this is taking care of in the lookup above
            }

            return double.NaN;
        }

        #region Calculations
        /// <summary>
        /// Derives the combined measures from components already stored, so it must run after
        /// setResultValue has filled SIGMA_1..3 and the displacements. Each result is written only
        /// if its type is in use and its inputs are not NaN.
        /// </summary>
        public void PostProcessResults()
        {
            if (_resultsToUse.TypesToUse.Contains(SOLID_DATA_TYPES.TOTAL_DISPLACEMENT))
            {
                double dx = GetResult(SOLID_DATA_TYPES.DISPLACEMENT_X);
                double dy = GetResult(SOLID_DATA_TYPES.DISPLACEMENT_Y);
                double dz = GetResult(SOLID_DATA_TYPES.DISPLACEMENT_Z);

                //!isnan since it either displaced or it doesn't...if one is nan
                //then the rest are, or there's another problem
                //UPDATE: breaking this into the individual components actually creates an even colored block 
                //for our (not great) test model, which is horrible color mapping
                if (!dx.IsNaN() && !dy.IsNaN() && !dz.IsNaN())
                {
                    Vector3D vectorDisplacement = new Vector3D(dx, dy, dz);
                    // Magnitude of the displacement vector, e.g. (3, 4, 0) gives 5.
                    Results[SOLID_DATA_TYPES.TOTAL_DISPLACEMENT] = vectorDisplacement.Length;
                }
            }

            double max = GetResult(SOLID_DATA_TYPES.SIGMA_1);
            double mid = GetResult(SOLID_DATA_TYPES.SIGMA_2);
            double min = GetResult(SOLID_DATA_TYPES.SIGMA_3);

            if (_resultsToUse.TypesToUse.Contains(SOLID_DATA_TYPES.MEAN_STRESS))
            {
                //mean stress = (σ1 + σ2 + σ3) / 3
                if (!max.IsNaN() && !mid.IsNaN() && !min.IsNaN())
                {
                    // Example: σ1 = 30, σ2 = 20, σ3 = 10 gives 20.
                    Results[SOLID_DATA_TYPES.MEAN_STRESS] = (max + mid + min) / 3f;
                }
            }
            if (_resultsToUse.TypesToUse.Contains(SOLID_DATA_TYPES.DIFFERENTIAL_STRESS))
            {
                //differential stress = σ1 - σ3
                if (!max.IsNaN() && !min.IsNaN())
                {
                    Results[SOLID_DATA_TYPES.DIFFERENTIAL_STRESS] = max - min;
                }
            }

            if (_resultsToUse.TypesToUse.Contains(SOLID_DATA_TYPES.VON_MISES_STRESS))
            {
                //von mises = square root of (1/2[(¶1 À ¶2)2 + (¶2 À ¶3)2 + (¶3 À ¶1)2])
                if (!max.IsNaN() && !mid.IsNaN() && !min.IsNaN())
                {
                    // Example: σ1 = 30, σ2 = 20, σ3 = 10 gives sqrt(0.5 × (100 + 100 + 400)) =
                    // sqrt(300) ≈ 17.32.
                    Results[SOLID_DATA_TYPES.VON_MISES_STRESS] =
                      System.Math.Sqrt(0.5 * (
                      System.Math.Pow(max - mid, 2) +
                      System.Math.Pow(mid - min, 2) +
                      System.Math.Pow(min - max, 2)));
                }
            }
            if (_resultsToUse.TypesToUse.Contains(SOLID_DATA_TYPES.ANGELIER_STRESS_RATIO))
            {
                // Skipped when σ1 equals σ3 to avoid dividing by zero.
                if (!max.IsNaN() && !mid.IsNaN() && !min.IsNaN() && max - min != 0)
                {
                    // Example: σ1 = 30, σ2 = 20, σ3 = 10 gives 10 / 20 = 0.5; the result is
                    // clamped to 0..1.
                    double r = (mid - min) / (max - min);
                    //expected range is 0 to 1 -> 1 is radially symmetric, 0/2 is vertical

                    Results[SOLID_DATA_TYPES.ANGELIER_STRESS_RATIO] = System.Math.Min(1, System.Math.Max(0, r));
                }
            }

            if (_resultsToUse.TypesToUse.Contains(SOLID_DATA_TYPES.SIGMA3_OVER_SIGMA1))
            {
                // Skipped when σ1 is zero to avoid dividing by zero.
                if (!max.IsNaN() && !min.IsNaN() && max != 0)
                {
                    Results[SOLID_DATA_TYPES.SIGMA3_OVER_SIGMA1] = min / max;
                }
            }

            if (_resultsToUse.TypesToUse.Contains(SOLID_DATA_TYPES.SPALLING))
            {
                double compstrength = GetResult(SOLID_DATA_TYPES.COMPRESSIVE_STRENGTH);
                // COMPRESSIVE_STRENGTH must be stored or present as user data; a zero strength
                // leaves spalling unset.
                if (!max.IsNaN() && !min.IsNaN() && !compstrength.IsNaN() && compstrength != 0)
                {
                    // Example: σ1 = 30, σ3 = 10, strength 40 gives 0.5.
                    Results[SOLID_DATA_TYPES.SPALLING] = (max - min) / compstrength;
                }
            }
        }
        #endregion //Calculations
    }
}
