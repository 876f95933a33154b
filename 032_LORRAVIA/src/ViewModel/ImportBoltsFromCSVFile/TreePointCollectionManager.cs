/*
 * Specialises TreeObservableCollectionManager for StartTrendPlungeLengthPoint rows without adding
 * members.
 */
using LORRAVIA.Model;

namespace LORRAVIA.ViewModel.ImportBoltsFromCSVFile {
    public class TreePointCollectionManager : TreeObservableCollectionManager<StartTrendPlungeLengthPoint> {
    }
}
