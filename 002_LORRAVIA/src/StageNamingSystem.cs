using System;
using System.Collections.Generic;
using System.Linq;

namespace LORRAVIA
{
    public static class StageNamingSystem
    {

        /// <summary>
        /// Names the stage about to be inserted at insertionIndex, using the numbers in its
        /// neighbours' names.
        /// </summary>
        public static string GetDefaultNameForStageInsertion(int insertionIndex, IList<Stage> currentStages)
        {
            // A null list throws rather than being treated as empty.
            if (currentStages == null)
            {
                throw new NullReferenceException();
            }

            var names = currentStages.Select(x => x.Name).ToList();
            return GetDefaultNameForStageInsertion(insertionIndex, names);
        }

        /// <summary>
        /// Example: with "Stage 1", "Stage 2", index 2 gives "Stage 3", index 1 gives "Stage 1.5"
        /// and index 0 gives "Stage 0.5". Names with no number fall back to "Stage " + (Count + 1).
        /// </summary>
        public static string GetDefaultNameForStageInsertion(int insertionIndex, IList<string> currentStages)
        {
            string sPreviousStage = null, sNextStage = null;
            if (insertionIndex > 0)
            {
                sPreviousStage = currentStages[insertionIndex - 1];
            }
            if (insertionIndex < currentStages.Count)
            {
                sNextStage = currentStages[insertionIndex];
            }

            double? dblPrevStageValue = GetFloatingDefaultIndex(sPreviousStage);
            double? dblNextStageValue = GetFloatingDefaultIndex(sNextStage);

            // Casting truncates, so "Stage 1.5" counts as 1 here.
            int? intPrevStageValue = dblPrevStageValue == null ? null : (int?)dblPrevStageValue.Value;
            int? intNextStageValue = dblNextStageValue == null ? null : (int?)dblNextStageValue.Value;

            List<double?> currentStageDoubles = new List<double?>(currentStages.Count);
            List<int?> currentStageInts = new List<int?>(currentStages.Count);
            foreach (string sStage in currentStages)
            {
                currentStageDoubles.Add(GetFloatingDefaultIndex(sStage));
                currentStageInts.Add(GetIntDefaultIndex(sStage));
            }

            // This code is set up to the Stage naming system
            // whereever possible - if the format has to breakdown in order to
            // really guarantee unique stage names, it will do so.

            // If there is a previous stage available
            if (dblPrevStageValue != null)
            {
                int iDefaultValue = intPrevStageValue.Value + 1;

                // If there is not a value for the next stage, or
                // the new default int value is less than the
                // value for the next stage, then try to use the
                // int value
                if (intNextStageValue == null || iDefaultValue < intNextStageValue.Value)
                {
                    // If the int value is not already being used,
                    // then set the value
                    if (!currentStageInts.Contains(iDefaultValue))
                    {
                        return "Stage " + iDefaultValue;
                    }
                }

                // Otherwise, create a value between the two stages
                if (dblNextStageValue != null)
                {
                    // If the two values are equal, then it doesn't
                    // matter what value we pick. Use the default
                    // value
                    if (dblNextStageValue.Value == dblPrevStageValue.Value)
                    {
                        return "Stage " + (currentStages.Count + 1);
                    }
                    double diff = dblNextStageValue.Value - dblPrevStageValue.Value;

                    // Halve the difference until an unused value is found
                    double dblToUse;
                    // Halves the gap from prev toward next: between 1 and 2 this tries 1.5, then
                    // 1.25, then 1.125, until a value is free.
                    do
                    {
                        diff = diff / 2;
                        dblToUse = dblPrevStageValue.Value + diff;
                    }
                    while (currentStageDoubles.Contains(dblToUse));

                    return "Stage " + dblToUse;
                }
            }
            else
            {
                if (dblNextStageValue != null)
                {
                    int iDefaultValue = intNextStageValue.Value - 1;

                    // If the int value is not already being used,
                    // then set the value
                    if (!currentStageInts.Contains(iDefaultValue) && iDefaultValue > 0)
                    {
                        return "Stage " + iDefaultValue;
                    }
                    else if (insertionIndex == 0)
                    {
                        // Now if the value we're getting is the first stage
                        // set it to half the next value
                        double dblToUse = dblNextStageValue.Value;
                        // Halves toward zero: next 1 tries 0.5, then 0.25, until a value is free.
                        do
                        {
                            dblToUse = dblToUse / 2;
                        }
                        while (currentStageDoubles.Contains(dblToUse));

                        return "Stage " + dblToUse;
                    }
                }
            }

            // Otherwise, take the current # of stages and add one
            return "Stage " + (currentStages.Count + 1);

        }

        private static double? GetFloatingDefaultIndex(String thisStage)
        {
            if (thisStage == null)
            {
                return null;
            }
            // Only the word "Stage" and spaces are stripped, so any other text gives no number.
            // Parsing here and the "Stage " + value formatting both use the current culture.
            thisStage = thisStage.Replace("Stage", "");
            thisStage = thisStage.Replace(" ", "");
            if (Double.TryParse(thisStage, out double value))
            {
                // Zero, NaN and infinity count as no number; halving them gives the same value
                // back, so the halving loops could never find a free one.
                if (value == 0 || double.IsNaN(value) || double.IsInfinity(value))
                {
                    return null;
                }
                return value;
            } 
            else 
            {
                return null;
            }
        }

        private static int? GetIntDefaultIndex(string thisStage)
        {
            if (thisStage == null)
            {
                return null;
            }
            thisStage = thisStage.Replace("Stage", "");
            thisStage = thisStage.Replace(" ", "");
            if (Int32.TryParse(thisStage, out Int32 intValue))
            {
                return intValue;
            }
            else
            {
                return null;
            }
        }
    }
}
