/*
 * Static rules that choose which solid data type IDs to read, and which support kinds to include,
 * during the inter-stage post pass. NUM_MATERIALS acts as the all-materials selection:
 * GetSolidTypesForPostPassInterstage returns null for it, and every Include method returns true
 * for it.
 */
using LORRAVIA;
using System;
using System.Collections.Generic;

namespace RS3
{
    /// <summary>
    /// Test-constructible rules for PostFileReadPass inter-stage file reads (FileReadManager / ReadAllResults).
    /// Mirrors the branch logic in FileReadManager.PostFileReadPassInterStage.
    /// </summary>
    public static class ReadAllResultsPostPassPolicy
    {
        /// <summary>Solid FLAC data types for post-pass reads (see PostFileReadPassInterStage).</summary>
        public static IReadOnlyList<ulong> GetSolidTypesForPostPassInterstage(
            Results.Material materialsToRead,
            HashSet<ulong> tupleSolidTypes,
            Func<Results.Material, List<ulong>> getAllDataTypesForMaterial)
        {
            // The callback is checked before the switch, so a null callback throws even for
            // selections that never call it, such as SOLIDS or NUM_MATERIALS.
            if (getAllDataTypesForMaterial == null)
                throw new ArgumentNullException(nameof(getAllDataTypesForMaterial));

            switch (materialsToRead)
            {
                // A null result means no material-specific list applies. This is kept apart from
                // an empty list, which the sorted branches return when there are no types.
                case Results.Material.NUM_MATERIALS:
                    return null;
                case Results.Material.SOLIDS:
                    return ToSortedList(tupleSolidTypes);
                case Results.Material.SPRINGS:
                    return ToSortedList(getAllDataTypesForMaterial(Results.Material.SPRINGS));
                case Results.Material.DYNAMIC:
                    return ToSortedList(getAllDataTypesForMaterial(Results.Material.DYNAMIC));
                case Results.Material.LINERS:
                case Results.Material.JOINTS:
                case Results.Material.BOLTS:
                case Results.Material.BEAMS:
                    // All four support materials share one builder, which is passed the material
                    // and a null second argument.
                    return ToSortedList(ResultsForStage.BuildSolidDataTypesForMaterialRead(materialsToRead, null));
                default:
                    return null;
            }
        }

        public static bool IncludeBoltsPostPass(Results.Material m) =>
            m == Results.Material.NUM_MATERIALS || m == Results.Material.BOLTS;

        public static bool IncludeBeamsForepolesPilesPostPass(Results.Material m) =>
            m == Results.Material.NUM_MATERIALS || m == Results.Material.BEAMS;

        public static bool IncludeLinersPostPass(Results.Material m) =>
            m == Results.Material.NUM_MATERIALS || m == Results.Material.LINERS;

        public static bool IncludeJointsPostPass(Results.Material m) =>
            m == Results.Material.NUM_MATERIALS || m == Results.Material.JOINTS;

        /// <summary>
        /// True for any single material and false only when NUM_MATERIALS selects everything.
        /// </summary>
        public static bool UseFileReadGateForSupportInterstageAggregation(Results.Material m) =>
            m != Results.Material.NUM_MATERIALS;

        private static List<ulong> ToSortedList(HashSet<ulong> set)
        {
            if (set == null || set.Count == 0)
                return new List<ulong>();
            // The set is copied before sorting, so the caller's collection is left unchanged. For
            // example, {7, 2, 5} gives [2, 5, 7].
            var list = new List<ulong>(set);
            list.Sort();
            return list;
        }

        private static List<ulong> ToSortedList(List<ulong> fromMetadata)
        {
            if (fromMetadata == null || fromMetadata.Count == 0)
                return new List<ulong>();
            var list = new List<ulong>(fromMetadata);
            list.Sort();
            return list;
        }
    }
}
