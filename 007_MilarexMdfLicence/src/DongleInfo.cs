using System;

namespace Milarex.Mdf.Licence
{
    /// <summary>
    /// Information about a dongle
    /// </summary>
    [Serializable]
    public class DongleInfo
    {
        /// <summary>
        /// Gets or sets Id for the dongle
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Gets or sets Type for the dongle - standard, base, ingredient
        /// </summary>
        public string Type { get; set; }

        /// <summary>
        /// Gets or sets LicencePlate of the dongle
        /// </summary>
        public string LicencePlate { get; set; }

        /// <summary>
        /// Gets or sets VendorName - generally Milarex
        /// </summary>
        public string VendorName { get; set; }
    }
}
