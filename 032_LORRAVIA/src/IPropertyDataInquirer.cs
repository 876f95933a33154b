using System.Collections.Generic;
using System.Linq;

namespace LORRAVIA
{
    /// <summary>
    /// inquiery propertyData from a proj
    /// </summary>
    public interface IPropertyDataInquirer
    {
        /// <summary>
        /// Gathers every PropertyData in proj, keyed by its unique ID.
        /// </summary>
        Dictionary<string, PropertyData> InquryAllPropertyDataInUniqueID(ICAD3DProject proj);
    }
}
