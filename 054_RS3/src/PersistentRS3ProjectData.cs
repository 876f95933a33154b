namespace RS3
{
    /// <summary>
    /// Project-level store of the last-selected item in each property window; all start as empty
    /// strings.
    /// </summary>
    public class PersistentRS3ProjectData : LORRAVIA.PersistentProjectData
    {
        public PersistentRS3ProjectData()
        {
            this.MatPropWindowLastSelectedID = "";
            this.BoltPropWindowLastSelectedID = "";
            this.LinerPropWindowLastSelectedID = "";
            this.LinerInterfacePropWindowLastSelectedID = "";
            this.LinerLiningPropWindowLastSelectedID = "";
            this.BeamPropWindowLastSelectedID = "";
            this.PFPPropWindowLastSelectedID = "";
        }

        // RS2 allowed the user to enter a material
        // selection for non-redundant mode.  RS3
        // does not allow the user to enter a selection
        // for non-redundant mode, but the project
        // saves the last one selected by the user
        // in RS2, so that if the user ever switches back to RS2,
        // his/her last selection will still be restored.
        //
        public string MatPropWindowLastSelectedID { get; set; }

        /// <summary>
        /// The remaining IDs follow the same pattern, one per property window, saved with the
        /// project.
        /// </summary>
        public string BoltPropWindowLastSelectedID { get; set; }

        public string LinerPropWindowLastSelectedID { get; set; }
        public string LinerInterfacePropWindowLastSelectedID { get; set; }
        public string LinerLiningPropWindowLastSelectedID { get; set; }

        public string BeamPropWindowLastSelectedID { get; set; }

        public string PFPPropWindowLastSelectedID { get; set; }
    }
}
