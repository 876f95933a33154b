using System.Collections.ObjectModel;
using JointBlock_Model;
using LORRAVIA;

namespace GarveNix
{
    /// <summary>
    /// One stage of the stage water assignment: the stage and a row per material with the water
    /// chosen for it.
    /// </summary>
    public class StageWrapper
    {
        public StageWrapper(Stage s)
        {
            stage = s;
            materials = new ObservableCollection<MaterialWrapper>();
        }

        public Stage stage { get; private set; }

        public ObservableCollection<MaterialWrapper> materials { get; private set; }
    }
}
