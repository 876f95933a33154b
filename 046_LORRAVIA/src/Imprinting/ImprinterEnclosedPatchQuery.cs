/*
 * Adds to a shared dictionary, keyed by patch ID, every patch whose bounding box lies strictly
 * inside the bounding box of at least one imprinter mesh on all three axes. Entries already in the
 * dictionary are kept, and each patch ID is added at most once.
 */
using System.Collections.Generic;
using devDept.Geometry;

namespace LORRAVIA.Imprinting
{
    public static class ImprinterEnclosedPatchQuery
    {
        /// <summary>
        /// Add new patches into the quriedPatches Dictionary.
        /// If a patch is already in quiredPatches, then do not add that new patch.
        /// </summary>
        public static void QueryImprintedEnclosedPatches(IEnumerable<ConnectedTrianglesPatch> patches,
            IEnumerable<ImprinterParams> imprinters, ref Dictionary<int, ConnectedTrianglesPatch> quiredPatches)
        {
            foreach (ConnectedTrianglesPatch patch in patches)
            {
                foreach (ImprinterParams imprinter in imprinters)
                {
                    // The key check comes first, so an ID that is already present skips the box
                    // test and never reaches Add, which would otherwise throw on a duplicate key.
                    if (quiredPatches.ContainsKey(patch.ID) == false && PatchEnclosedByImprinter(patch, imprinter))
                    {
                        quiredPatches.Add(patch.ID, patch);
                    }
                }
            }
        }

        private static bool PatchEnclosedByImprinter(ConnectedTrianglesPatch patch, ImprinterParams imprinter)
        {
            var patchBboxMin = patch.BBoxMin;
            var patchBboxMax = patch.BBoxMax;

            var imprinterBboxMin = imprinter.Mesh.BoxMin;
            var imprinterBboxMax = imprinter.Mesh.BoxMax;

            // The inequalities are strict, so a patch whose minimum X equals the imprinter's
            // minimum X is not treated as enclosed.
            return imprinterBboxMin.X < patchBboxMin.X
                    && imprinterBboxMax.X > patchBboxMax.X
                    && imprinterBboxMin.Y < patchBboxMin.Y
                    && imprinterBboxMax.Y > patchBboxMax.Y
                    && imprinterBboxMin.Z < patchBboxMin.Z
                    && imprinterBboxMax.Z > patchBboxMax.Z;
        }
    }
}
