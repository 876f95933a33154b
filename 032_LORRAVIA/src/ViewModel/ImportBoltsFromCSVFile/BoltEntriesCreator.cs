using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using devDept.Geometry;
using LORRAVIA.Bolts;

namespace LORRAVIA.ViewModel.ImportBoltsFromCSVFile
{
    /// <summary>
    /// Turns valid CSV rows into one entry per bolt, each with its own property and the shared
    /// translation.
    /// </summary>
    public static class BoltEntriesCreator
    {
        /// <summary>
        /// Get data for each bolt entry from csv data rows.
        /// </summary>
        /// <param name="dataRows">the csv file data rows</param>
        /// <param name="stages">stage structure of the project</param>
        /// <param name="boltPropsLibrary">BoltPropertiesLibrary in the project</param>
        /// <param name="geomDef">CSVImportOptions</param>
        public static List<ImportedBoltEntry> GetBoltEntriesFromDataRows(IEnumerable<RowProp> dataRows,
            IReadOnlyObservableCollection<Stage> stages,
            ICollectionView boltPropsLibrary,
            ImportBoltsFromCSVWizardVM.CSVImportOptionType geomDef,
            Translation translation)
        {
            var parser =
                ImportedBoltGeometryDataParserSelector.GetBoltGeometryDataParserByGeometryDefinition(geomDef);

            // Invalid rows are dropped, so the result may be shorter than the input and its
            // indices may not match the file rows.
            var rows = dataRows.Where(r => r.IsRowValid);

            var boltEntries = new List<ImportedBoltEntry>();
            foreach (var row in rows)
            {
                boltEntries.Add(new ImportedBoltEntry(parser.ParseFromDataRow(row), GetBoltPropertyFromDataRow(row, stages, boltPropsLibrary), translation));
            }

            return boltEntries;
        }

        /// <summary>
        /// Get the bolt properties from a data row of csv file.
        /// </summary>
        private static ImportedBoltProperty GetBoltPropertyFromDataRow(RowProp dataRow,
            IReadOnlyObservableCollection<Stage> stages,
            ICollectionView boltPropsLibrary)
        {
            return new ImportedBoltProperty(stages, boltPropsLibrary,
                dataRow.BoltDataComboData.SelectedData,
                dataRow.InstallStageComboData.SelectedData,
                dataRow.RemovalStageComboData.SelectedData);
        }
    }
}
