using System;

namespace RS3
{
    /// <summary>
    /// Mesh settings for RS3 hybridities
    /// </summary>
    public class RS3MeshSettings : LORRAVIA.MeshSettings
    {
        /// <summary>
        /// Constructor. Initializes to default settings.
        /// </summary>
        public RS3MeshSettings() 
        {
            //none
        }

        /// <summary>
        /// Copy constructor.
        /// </summary>
        /// <param name="other"></param>
        public RS3MeshSettings(RS3MeshSettings other) : base(other)
        {
            // IsHybrid has a private setter, so copying it here is the only way a new instance
            // inherits it apart from SetHybrid.
            IsHybrid = other.IsHybrid;
        }

        /// <summary>
        /// Whether the mesh is hybrid.
        /// </summary>
        public bool IsHybrid { get; private set; }

        /// <summary>
        /// Sets hybridization of this instance.
        /// </summary>
        /// <param name="isHybrid">The is hybrid.</param>
        public void SetHybrid(bool isHybrid) =>IsHybrid = isHybrid;

        /// <summary>
        /// Copy the settings from one instance to another.
        /// </summary>
        /// <param name="other" type="RS3.MeshSettings">Settings object to copy from.</param>
        public void copyFrom(RS3MeshSettings other)
        {
            base.copyFrom(other);
            IsHybrid = other.IsHybrid;
        }

        /// <summary>
        /// Check if the settings equal some other settings.
        /// </summary>
        /// <param name="other" type="RS3.MeshSettings">Settings object to compare this to.</param>
        public bool Equals(RS3MeshSettings other)
        {
            // Base equality is checked first; IsHybrid alone never makes two settings equal.
            return base.Equals(other) && IsHybrid == other.IsHybrid;
        }

        public override void fromXML(LORRAVIA.XObjectElement xMeshSettings, LORRAVIA.XDocumentWithMetadata xDoc)
        {
            base.fromXML(xMeshSettings, xDoc);
            // Files written before version 1.001 carry no IsHybrid entry; a missing label reads as
            // NaN and is mapped to -1 so such files keep the current value.
            double version = xDoc.getVersionMetadata("MESH_SETTINGS_VERSION_LABEL");
            version = double.IsNaN(version) ? -1.0 : version;
            if (version >= 1.001)
            {
                IsHybrid = xMeshSettings.Item("IsHybrid", IsHybrid);
            }
        }

        public override LORRAVIA.XObjectElement toXML(LORRAVIA.XObjectElement xMeshSettings, LORRAVIA.XDocumentWithMetadata xDoc)
        {
            base.toXML(xMeshSettings, xDoc);
            xMeshSettings.Item("IsHybrid", IsHybrid);
            return xMeshSettings;
        }

        public override void fromSerialObject(LORRAVIA.SerialHierarchicalObjectElement shObject, LORRAVIA.SerialHierarchicalDocumentWithMetadata shDoc)
        {
            base.fromSerialObject(shObject, shDoc);
            double version = shDoc.getVersionMetadata("MESH_SETTINGS_VERSION_LABEL");
            version = double.IsNaN(version) ? -1.0 : version;
            // The binary stream has no key names, so IsHybrid is read only when the writer is
            // known to have appended it; reading it from an older stream would consume bytes meant
            // for something else.
            if (version >= 1.001)
            {
                // This read must stay last and in step with the single Write in toSerialObject.
                IsHybrid = shObject.ReadBoolean();
            }
        }

        public override LORRAVIA.SerialHierarchicalObjectElement toSerialObject(LORRAVIA.SerialHierarchicalObjectElement shObject, LORRAVIA.SerialHierarchicalDocumentWithMetadata shDoc)
        {
            base.toSerialObject(shObject, shDoc);
            // Written after all base fields, so the read side must consume it in the same
            // position.
            shObject.Write(IsHybrid);
            return shObject;
        }
    }
}
