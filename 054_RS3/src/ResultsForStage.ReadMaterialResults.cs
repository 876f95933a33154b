using System;
using System.Collections.Generic;
using System.Linq;

namespace RS3
{
    public partial class ResultsForStage
    {

        /// <summary>
        /// The length of data stored in the comparison array for every comparison measure. Material types not listed are not useful for comparison.
        /// </summary>
        public int getNumResultsComparisonMeasures(Results.Material mat)
        {
            int n = 0;

            // Materials with no case, SPRINGS excepted, keep 0, meaning they hold no comparison
            // data.
            switch (mat)
            {
                case Results.Material.SOLIDS:
                    n = 52;
                    break;
                case Results.Material.SPRINGS:
                    n = 4;
                    break;
                case Results.Material.LINERS:
                    n = 17;
                    break;
                case Results.Material.JOINTS:
                    n = 8;
                    break;
                case Results.Material.BOLTS:
                    n = 18;
                    break;
                case Results.Material.BEAMS:
                    n = 17;
                    break;
            }
            return n;
        }

        /// <summary>
        /// Solid data types to request when reading results for the given material.
        /// </summary>
        /// <param name="material">The material to read results fro</param>
        /// <param name="callerSolidTypes">Optional caller-requested solid data type hash set.</param>
        /// <returns>Hash Set containing the data types.</returns>
        public static HashSet<ulong> BuildSolidDataTypesForMaterialRead(Results.Material material, HashSet<ulong> callerSolidTypes)
        {
            EnsureMaterialAllowedForReadResults(material);

            switch (material)
            {
                case Results.Material.SOLIDS:
                    // The caller's set is copied, so later changes to the returned set do not
                    // touch the caller's set. A null request gives an empty set, which a solids
                    // read then rejects.
                    return callerSolidTypes != null ? new HashSet<ulong>(callerSolidTypes) : new HashSet<ulong>();

                case Results.Material.LINERS:
                case Results.Material.JOINTS:
                case Results.Material.BOLTS:
                case Results.Material.BEAMS:
                    // Support materials ignore the caller's set. They request only the
                    // displacement prerequisites their results depend on.
                    return ResultsSolidsForStage.UnionSolidTypesWithDisplacementPrerequisites(
                        Array.Empty<ulong>());

                default:
                    throw new ArgumentOutOfRangeException(nameof(material));
            }
        }

        /// <summary>
        /// Reads results for the given material.
        /// </summary>
        /// <param name="material">Material whose results to read.</param>
        /// <param name="solidDataTypes">At least one data type required for <see cref="Results.Material.SOLIDS"/>; ignored for support types.</param>
        /// <param name="automating">Passed on to the solid data type read.</param>
        /// <remarks>
        /// Support materials (bolts, beams, liners and joints) read their results when they are
        /// not yet read. Liners and joints are read together unless both are already read.
        /// Displacement prerequisites are read first unless they are already present.
        /// </remarks>
        public bool ReadResultsForMaterial(Results.Material material, HashSet<ulong> solidDataTypes, bool automating)
        {
            EnsureMaterialAllowedForReadResults(material);

            if (material == Results.Material.SOLIDS)
            {
                // A solids read must name at least one data type. An empty request throws rather
                // than returning true having read nothing.
                RequireNonEmptySolidDataTypesForSolidsRead(solidDataTypes);
                return Solids.EnsureOrReadSolidDataTypes(solidDataTypes, automating);
            }

            // Every material reaching this point is a support type, because the guard above
            // rejects anything else.
            return ReadResultsForSupportType(material, automating);
        }

        private bool ReadResultsForSupportType(Results.Material material, bool automating)
        {
            // Short-circuit: the displacement solid types are read only when at least one of them
            // is not already marked read. If that read fails, no support material is read.
            bool prerequisitesSatisfied =
                SupportMaterialDisplacementPrerequisitesSatisfiedByExistingRead() ||
                Solids.EnsureOrReadSolidDataTypes(
                    SupportMaterialReadDisplacementSolidTypes,
                    automating);

            switch (material)
            {
                case Results.Material.BOLTS:
                    // A bolts result already read from file is reused. Otherwise it is read now.
                    return prerequisitesSatisfied &&
                           (Bolts.FileRead || Bolts.readResults());

                case Results.Material.BEAMS:
                    return prerequisitesSatisfied &&
                           (BeamsForepolesPiles.FileRead || BeamsForepolesPiles.readResults());

                case Results.Material.LINERS:
                case Results.Material.JOINTS:
                    return prerequisitesSatisfied && ReadLinersJointsResults();

                default:
                    throw new ArgumentOutOfRangeException(nameof(material));
            }
        }

        private bool ReadLinersJointsResults()
        {
            // Liners and joints are read as a pair. If only one of them is already read, both are
            // read again.
            if (Liners.FileRead && Joints.FileRead)
            {
                return true;
            }

            // Liners are read first. If that fails, joints are not attempted and the call returns
            // false.
            return Liners.readResults() && Joints.readResults();
        }

        /// <summary>
        /// Support reads always need the same displacement set, so it is built once per type. It is
        /// the displacement prerequisites unioned with an empty request.
        /// </summary>
        private static readonly HashSet<ulong> SupportMaterialReadDisplacementSolidTypes =
            ResultsSolidsForStage.UnionSolidTypesWithDisplacementPrerequisites(
                Array.Empty<ulong>());

        private bool SupportMaterialDisplacementPrerequisitesSatisfiedByExistingRead()
        {
            // All over an empty set is true, so an empty prerequisite set always counts as already
            // read.
            return System.Linq.Enumerable.All(
                SupportMaterialReadDisplacementSolidTypes,
                dt => Solids.getDataTypeRead(dt));
        }

        /// <summary>
        /// This guard runs before each read, so SPRINGS and other unlisted materials throw here
        /// rather than partway through a read.
        /// </summary>
        private static void EnsureMaterialAllowedForReadResults(Results.Material material)
        {
            switch (material)
            {
                case Results.Material.SOLIDS:
                case Results.Material.LINERS:
                case Results.Material.JOINTS:
                case Results.Material.BOLTS:
                case Results.Material.BEAMS:
                    return;
                default:
                    throw new ArgumentOutOfRangeException(nameof(material));
            }
        }

        private static void RequireNonEmptySolidDataTypesForSolidsRead(HashSet<ulong> solidDataTypes)
        {
            if (solidDataTypes == null)
            {
                throw new ArgumentNullException(nameof(solidDataTypes));
            }

            if (solidDataTypes.Count == 0)
            {
                throw new ArgumentException(
                    "At least one solid data type is required.",
                    nameof(solidDataTypes));
            }
        }
    }

}
