using System.Collections.Generic;
using System.Windows;

namespace LORRAVIA
{
    public abstract class IGenericManufacturerCollection
    {

        /* Function that returns True if the guid exists in the databse.
        * This is used during the loading of older RFC projects.
        * These project might try to use older products that don't exist since the version of the libary is older
        */
        public abstract bool CheckExists(string guid);

        /// <summary>
        /// Implementations return distinct names filtered by the enabled manufacturers unless
        /// ShowAllCommonTypes is set.
        /// </summary>
        public abstract List<string> GetManufacturerList();

        // Function that returns the Reference of a product GUID
        public abstract string GetReference(string guid);

        // Function that returns the ReferenceHyperlink of a product GUID
        public abstract string GetReferenceHyperlink(string guid);

    }

    public abstract class GenericPropertiesLibraryTemplate
    {
        public string GUID;
        public string Manufacturer;
        public string Reference;
        public string ReferenceHyperlink;

        /// <summary>
        /// ReferenceHyperlink is not set here. Subclasses fill it in after base construction.
        /// </summary>
        public GenericPropertiesLibraryTemplate(string guid, string manufacturer,  string reference)
        {
            GUID = guid;
            Manufacturer = manufacturer;
            Reference = reference;
        }
    }

}
