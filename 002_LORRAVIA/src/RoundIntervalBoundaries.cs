using System;
using System.Linq;


namespace LORRAVIA
{
    public class RoundIntervalBoundaries
    {
        /// <summary>
        /// This function expands the interval to round numbers.
        /// </summary>
        /// <param name="minv">The lower value of the interval</param>
        /// <param name="maxv">The upper value of the interval</param>
        /// <param name="intervalSize">The size of the subintervals, calculated assuming an even number of subintervals</param>
        /// <param name="intervalCount">The number of subintervals</param>
        public static void roundIntervalBoundaries(ref double minv, ref double maxv, out double intervalSize, int intervalCount)
        {
            double old_minv = minv, old_maxv = maxv;
            double old_val, new_val, offset_val, max_val, tolerance;
                                              
            // The tolerance is relative to the interval's magnitude, never below 1e-9, and decides
            // when the range counts as a single value.
            tolerance = 1.0e-9 * ((Math.Abs(maxv) + Math.Abs(minv)));
            if (tolerance < 1.0e-9) tolerance = 1.0e-9;
            old_val = (maxv - minv) / intervalCount;

            if (Math.Abs(old_val) < tolerance)
            {
                //widen the interval slightly if all the values are equal 
                maxv += tolerance;
                minv -= tolerance;
                old_val = (maxv - minv) / intervalCount;
                intervalSize = old_val;
                return;
            }

            if (old_val < 1)
            {
                // Rounds the exponent down for values below 1; e.g. 0.03 gives 10^-2, not the
                // 10^-1 the truncating cast would give.
                new_val = Math.Pow(10.0, (int)(Math.Log10(old_val) - 0.99999));
            }
            else
            {
                new_val = Math.Pow(10.0, (int)(Math.Log10(old_val)));
            }

            double scaled_val = old_val / new_val;
            double unrounded_val = scaled_val;
            // Rounds the scaled step up to the next half unit; e.g. 2.3 becomes 2.5, with max_val
            // one half step higher.
            scaled_val = (int)(2.0 * scaled_val + 1) * 0.5;
            max_val = (int)(2.0 * unrounded_val + 2) * 0.5;
            old_val = scaled_val * new_val;
            offset_val = max_val * new_val - old_val;
            // The lower bound snaps down to a step multiple; negatives use -0.9999 so truncation
            // rounds away from zero.
            if (minv >= 0) minv = (int)(minv / old_val) * old_val;
            else
                minv = (int)(minv / old_val - 0.9999) * old_val;

            max_val = minv + intervalCount * old_val;
            double prev_max_val = max_val;

            // Grows the step until intervalCount steps reach maxv; if growth stalls, the original
            // bounds come back with an even split.
            while (max_val < maxv)
            {
                old_val += offset_val;
                max_val = minv + intervalCount * old_val;

                if (max_val <= prev_max_val) // prevent infinite loop if my arithmetic calculation of offset_val() is off
                {
                    minv = old_minv;
                    maxv = old_maxv;
                    intervalSize = (maxv - minv) / intervalCount;
                    return;
                }
                else
                    prev_max_val = max_val;
            }

            maxv = max_val;
            intervalSize = old_val;
        }


        /// <summary>
        /// This function expands the interval to round numbers. It is (slightly) different
        /// from roundIntervalBoundaries.
        /// </summary>
        /// <param name="minv">The lower value of the interval</param>
        /// <param name="maxv">The upper value of the interval</param>
        /// <param name="intervalSize">The size of the subintervals, calculated assuming an even number of subintervals</param>
        /// <param name="intervalCount">The number of subintervals</param>
        public static void roundIntervalBoundaries2(ref double minv, ref double maxv, out double intervalSize, int intervalCount)
        {
            bool success;
            int si, jj, kk;
            double int_size, new_val, min0val, max0val, tolerance;
            // Steps are limited to 1, 2, 2.5 and 5 times a power of ten; the smallest one not
            // below the raw step and the next three larger are tried in turn.
            double[] acceptedval = { 1.0, 2.0, 2.5, 5.0 };
            double[] trialval = new double[4];
            double zero = 1.0E-9;

            tolerance = zero * ((Math.Abs(maxv) + Math.Abs(minv)));
            if (tolerance < zero) tolerance = zero;                                  
            int_size = (maxv - minv) / intervalCount;

            if (Math.Abs(int_size) < tolerance)
            {
                //widen the interval slightly if all the values are equal 
                maxv += tolerance;
                minv -= tolerance;
                int_size = (maxv - minv) / intervalCount;
                intervalSize = int_size;
                return;
            }

            intervalSize = int_size;

            if (int_size < 1.0)     
                new_val = Math.Pow(10.0, (int)(Math.Log10(int_size) - 0.99999));
            else
                new_val = Math.Pow(10.0, (int)Math.Log10(int_size));

            si = 0;
            success = false;
            while (!success && si <= 1)
            {
                for (jj = 0; !success && jj < 4; jj++)
                {
                    if (acceptedval[jj] * new_val * Math.Pow(10.0, si) >= int_size)
                    {
                        for (kk = 0; kk < 4; kk++)
                        {
                            // Candidates past 5 wrap to the next decade, e.g. starting from 5
                            // gives 5, 10, 20, 25.
                            if (jj + kk >= 4) trialval[kk] = acceptedval[(jj + kk) % 4] * new_val * Math.Pow(10.0, si + 1);
                            else trialval[kk] = acceptedval[(jj + kk) % 4] * new_val * Math.Pow(10.0, si);
                            success = true;
                        }
                    }
                }
                si++;
            }
            for (jj = 0; jj < 4; jj++)
            {
                if (minv > 0) min0val = trialval[jj] * (int)(minv / trialval[jj]);
                else
                    min0val = trialval[jj] * (int)(minv / trialval[jj] - 0.9999999);
                max0val = min0val + intervalCount * trialval[jj];
                // The first candidate whose span passes strictly beyond maxv wins; if none does,
                // minv and maxv stay as given with the raw step.
                if (max0val > maxv)
                {
                    minv = min0val;
                    maxv = max0val;
                    intervalSize = trialval[jj];
                    return;
                }
            }            
        }
    }
}
