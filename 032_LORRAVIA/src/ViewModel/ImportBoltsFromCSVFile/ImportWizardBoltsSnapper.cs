/*
 * Snaps imported bolt entries onto the project's external geometry and records a message for each
 * bolt that fails, naming its CSV data row. The constructor records which data rows are valid so
 * that the i-th entry can be traced back to its row. SnapBolts then replaces the geometry of each
 * snapped bolt in place and uses the settings to decide whether unsnapped bolts are kept.
 */
using System.Collections.Generic;
using System.Linq;
using LORRAVIA.Bolts;

namespace LORRAVIA.ViewModel.ImportBoltsFromCSVFile
{
    internal class ImportWizardBoltsSnapper
    {
        /// <summary>
        /// Turns the zero-based data row position into the one-based row number shown in messages.
        /// </summary>
        private const int ROW_INDEX_OFFSET = 1;
        private const string NO_VALID_EXTERNAL_RTREEE_MESH_ERROR_MESSAGE = "No valid external geometry was found to snap imported bolts";

        public ImportWizardBoltsSnapper(AssignPropertyStagingVM vm)
        {
            // Holds one entry per valid row, in row order: validities [true, false, true] give [1,
            // 3]. Entry i is used for bolt entry i, so the bolt entries must come from the valid
            // rows in the same order.
            ImportedBoltsToDataRowIndexMap = new();
            int i = 0;
            foreach (var d in vm.DataRows)
            {
                if (d.IsRowValid)
                    ImportedBoltsToDataRowIndexMap.Add(i + ROW_INDEX_OFFSET);
                i++;
            }
        }

        public int SuccessfullyImportedBoltsNum { get; private set; }

        public List<string> UnsnappedBoltsErrorMsgList { get; } = new();

        public List<int> ImportedBoltsToDataRowIndexMap { get; }

        public List<ImportedBoltEntry> SnapBolts(List<ImportedBoltEntry> boltEntries, SnapBoltsSettingVM snappingVM,
            CAD3DProject proj)
        {
            UnsnappedBoltsErrorMsgList.Clear();
            var snappedBolts = new List<ImportedBoltEntry>();
            IEnumerable<ImportedBoltGeometryData> importedBoltData = from entry in boltEntries select entry.GeomData;
            var geometryForSnapping = ExternalVolumesForSnappingBuilder.GetConcatenatedExternalVolumesForSnapping(proj);
            // Without external geometry nothing is snapped: one general message is recorded and an
            // empty list is returned, so the caller gets no bolts back.
            if (geometryForSnapping is null)
            {
                UnsnappedBoltsErrorMsgList.Add(NO_VALID_EXTERNAL_RTREEE_MESH_ERROR_MESSAGE);
                return snappedBolts;   // cannot snap, returns immediately
            }
            var snappingResult = LORRAVIA.Bolts.SnapBolts.SnapImportedBoltsData(
                importedBoltData, geometryForSnapping, snappingVM.SnapTolerance, snappingVM.SnapMethod);

            for (int i = 0; i < snappingResult.SnappingLocationFound.Count; i++)
            {
                // Index i of the snapping result matches index i of boltEntries, and the snapped
                // geometry overwrites the entry's own data.
                if (snappingResult.SnappingLocationFound[i])
                {
                    // replace with snapped data
                    boltEntries[i].GeomData = snappingResult.SnappedBoltsData[i];
                    snappedBolts.Add(boltEntries[i]);
                    SuccessfullyImportedBoltsNum += 1;
                }
                else
                {
                    UnsnappedBoltsErrorMsgList.Add(MakeSnapIssueErrorMessage(ImportedBoltsToDataRowIndexMap[i]));
                    // A bolt that fails to snap is still kept with its original geometry unless
                    // the settings ask to remove it.
                    if (!snappingVM.RemoveUnsnappedBolts) snappedBolts.Add(boltEntries[i]);
                }
            }

            return snappedBolts;
        }

        private static string MakeSnapIssueErrorMessage(int rowIdx) => $"Row {rowIdx}: Bolt could not be snapped";
    }
}
