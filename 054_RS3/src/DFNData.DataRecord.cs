using devDept.Eyeshot.Entities;

namespace RS3
{
    /// <summary>
    /// Short summary of DFNData.
    /// </summary>
    public class DFNData
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public DFNData(DFNToolModelID dfnmodelID, string n, string propID, Mesh dfn_e, Mesh dfn_applied)
        {
            this.DFNModelID  = dfnmodelID;
            this.Name        = n;
            this.PropertyID  = propID;
            this.DFNEntity   = dfn_e;
            this.DFNAppliedEntity = dfn_applied;
        }

        /// <summary>
        /// Copy constructor: both meshes are cloned, so later edits to either mesh on the copy
        /// never reach the source. A null source leaves every property at its default.
        /// </summary>
        public DFNData(DFNData d)
        {
            if (d == null) return;
            this.DFNModelID  = d.DFNModelID;
            this.Name        = d.Name;
            this.PropertyID  = d.PropertyID;
            this.DFNEntity   = d.DFNEntity?.Clone() as Mesh;
            this.DFNAppliedEntity = d.DFNAppliedEntity?.Clone() as Mesh;
        }

        /// <summary>
        /// Only the applied mesh is replaced; DFNEntity stays the untouched reference for later
        /// placements.
        /// </summary>
        public void UpdateAppliedEntity(Mesh m)
        {
            this.DFNAppliedEntity = m;
        }

        /// <summary>
        /// DFNID
        /// </summary>
        public DFNToolModelID DFNModelID { get; private set; }

        /// <summary>
        /// DFN name
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Property ID
        /// </summary>
        public string PropertyID { get; private set; }

        /// <summary>
        /// Actual mesh
        /// </summary>
        public Mesh DFNEntity { get; private set; }

        /// <summary>
        /// This is modified by application controller
        /// </summary>
        public Mesh DFNAppliedEntity { get; private set; }
    } // end class DFNData
} // end namespace RS3
