namespace Rocfall3
{
    /// <summary>
    /// Persistent Rocfall3 Project Data class, which derives from Persistent Project Data, but can contain
    /// additional data, if needed.
    /// </summary>
    public class PersistentRocfall3ProjectData : LORRAVIA.PersistentProjectData
    {
        #region Constructors

        /// <summary>
        /// Default Constructor.
        /// </summary>
        public PersistentRocfall3ProjectData()
        {
            MatPropWindowLastSelectedID = "";
        }

        #endregion

        #region Additional Data

        /// <summary>
        /// Last selected ID of material property window
        /// </summary>
        public string MatPropWindowLastSelectedID { get; set; }

        #endregion

    }
}
