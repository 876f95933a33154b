using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using devDept.Geometry;
using LORRAVIA.Bolts;

namespace LORRAVIA.ViewModel.ImportBoltsFromCSVFile
{
    /// <summary>
    /// Groups valid CSV rows by the bolt property each one resolves to, so every group shares one
    /// property.
    /// </summary>
    public class ImportedBoltsGroupsCreator
    {
        private readonly ImportBoltsFromCSVWizardVM.CSVImportOptionType _geomDefinition;

        public ImportedBoltsGroupsCreator(ImportBoltsFromCSVWizardVM.CSVImportOptionType geomDef)
        {
            _geomDefinition = geomDef;
        }

        /// <summary>
        /// Get a dictionary of imported bolts grouped by bolt properties, which is a list of imported bolt geometry applied
        /// with the corresponding bolt property.
        /// </summary>
        /// <param name="dataRows">csv file rows to be parsed</param>
        /// <param name="stages">stages in project</param>
        /// <param name="boltPropsLibrary">bolt properties in project</param>
        public Dictionary<ImportedBoltProperty, List<ImportedBoltGeometryData>>
            GetBoltsGroupsFromDataRows(IEnumerable<RowProp> dataRows,
                IReadOnlyObservableCollection<Stage> stages, 
                ICollectionView boltPropsLibrary)
        {
            // Invalid rows are skipped without notice. Each row that is kept adds exactly one
            // geometry entry.
            var validRows = dataRows.Where(r => r.IsRowValid);

            IBoltGeometryDataParsable parser =
                ImportedBoltGeometryDataParserSelector.GetBoltGeometryDataParserByGeometryDefinition(_geomDefinition);

            var boltsGroups = new Dictionary<ImportedBoltProperty, List<ImportedBoltGeometryData>>();

            foreach (var row in validRows)
            {
                var boltProp = GetBoltPropertyFromDataRow(row, stages, boltPropsLibrary);

                // A new ImportedBoltProperty is built for every row, so rows only share a group if
                // that type's equality treats equal settings as one key.
                if (!boltsGroups.TryGetValue(boltProp, out List<ImportedBoltGeometryData> importedBoltGeometryDataList))
                {
                    importedBoltGeometryDataList = new List<ImportedBoltGeometryData>();
                    boltsGroups.Add(boltProp, importedBoltGeometryDataList);
                }

                importedBoltGeometryDataList.Add(parser.ParseFromDataRow(row));
            }

            return boltsGroups;
        }

        /// <summary>
        /// Get the corresponding bolt property from a specific row of the csv file.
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

        /// <summary>
        /// Group BoltData based on the bolt properties.
        /// </summary>
        public static Dictionary<ImportedBoltProperty, List<ImportedBoltGeometryData>> GetBoltsGroups(IEnumerable<ImportedBoltEntry> boltEntries)
        {
            var boltsGroups = new Dictionary<ImportedBoltProperty, List<ImportedBoltGeometryData>>();

            foreach (var boltDataEntry in boltEntries)
            {
                if (!boltsGroups.TryGetValue(boltDataEntry.BoltProperty, out List<ImportedBoltGeometryData> importedBoltGeometryDataList))
                {
                    importedBoltGeometryDataList = new List<ImportedBoltGeometryData>();
                    boltsGroups.Add(boltDataEntry.BoltProperty, importedBoltGeometryDataList);
                }

                importedBoltGeometryDataList.Add(boltDataEntry.GeomData);
            }

            return boltsGroups;
        }
    }
}
