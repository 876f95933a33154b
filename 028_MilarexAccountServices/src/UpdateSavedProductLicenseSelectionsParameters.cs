using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Milarex.AccountServices
{
    /// <summary>
    /// Parameters for saving the current selections.
    /// </summary>
    [DataContract]
    public class UpdateSavedProductLicenseSelectionsParameters
    {
        /// <summary>
        /// The additions to the stored selelctions.
        /// </summary>
        [DataMember]
        public List<ProductLicense> SelectionsToAdd { get; set; }
        /// <summary>
        /// The removals from the stored selelctions.
        /// </summary>
        [DataMember]
        public List<ProductLicense> SelectionsToRemove { get; set; }

        /// <summary>
        /// Constructs a new instance.
        /// </summary>
        public UpdateSavedProductLicenseSelectionsParameters(IEnumerable<ProductLicense> selectionsToAdd,
            IEnumerable<ProductLicense> selectionsToRemove)
        {
            // ToList copies each sequence, so later changes to the caller's collections do not
            // reach these lists. A null argument throws ArgumentNullException; pass an empty
            // sequence when there is nothing to add or remove.
            SelectionsToAdd = selectionsToAdd.ToList();
            SelectionsToRemove = selectionsToRemove.ToList();
        }
    }
}
