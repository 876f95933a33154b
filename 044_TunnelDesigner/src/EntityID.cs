/*
 * Pairs a string identifier with a tunnel model identifier and an untyped auxiliary object. It
 * reads and writes both identifiers as items whose keys carry a caller-given suffix, so suffix "2"
 * uses keys "ID2" and "TunnelModelID2".
 */
using System;
using LORRAVIA;

namespace TunnelDesigner
{
    [Serializable]
    public class EntityID
    {
        public EntityID() { }
        public EntityID(string id, string tid)
        {
            ID = id;
            TunnelModelID = tid;
        }
        //Copy Constructor
        public EntityID(EntityID c)
        {
            ID = c.ID;
            TunnelModelID = c.TunnelModelID;
            // AuxData is never serialized, and the copy refers to the same object as the source.
            AuxData = c.AuxData;
        }

        //External serialization
        public virtual void fromXML_(XObjectElement xPropertyData, XDocumentWithMetadata xDoc, string indx)
        {
            // When no ID item exists, the read falls back to this fresh GUID, so the entity gets a
            // new distinct identity.
            string NEW_ID = Guid.NewGuid().ToString();
            ID = xPropertyData.Item("ID" + indx, NEW_ID);
            TunnelModelID = xPropertyData.Item("TunnelModelID" + indx, "NoTunnelModelID");

        }
        public virtual XObjectElement toXML_(XObjectElement xPropertyData, XDocumentWithMetadata xDoc, string indx)
        {
            xPropertyData.Item("ID" + indx, ID);
            xPropertyData.Item("TunnelModelID" + indx, TunnelModelID);
            return xPropertyData;
        }

        public string ID { get; private set; }
        public string TunnelModelID { get; private set; }

        public object AuxData { get; set; }
    }
}
