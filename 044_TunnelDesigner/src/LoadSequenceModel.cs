using System.Linq;
using LORRAVIA;

namespace TunnelDesigner
{
    public partial class LoadSequenceModel
    {
        /// <summary>
        /// The project's load property whose ID this sequence holds; like the other property
        /// look-ups of Aux, a missing ID gives the first load property of the project.
        /// </summary>
        public LoadConditions LoadProperty
        {
            get
            {
                var loads = CADStagedProject.PropertyLibrary.Where(p => p is LoadConditions).ToList();
                Aux.GetPropertyFromIDInCollection(loads, _LoadID, out PropertyData found_item);
                return found_item as LoadConditions;
            }
        }
    }
}
