/*
 * Pairs one BadFeature with a success flag and an optional log text, and saves them in a fixed
 * order: the feature's own fields first, then the flag, then the log. A null log is stored as the
 * sentinel string.
 */
using Deswik.Duf;

namespace LORRAVIA
{
    /// <summary>
    /// Instances of this object are used to encapsulate fixing information for Gocad 
    /// entities (holes, self-intersections, etc.).
    /// </summary>
    public class ItemToFix
    {
        /// <summary>
        /// A new item starts unsuccessful with no log. The feature may be left null here, but
        /// toSerialObject calls through it, so it must be set before saving.
        /// </summary>
        public ItemToFix(BadFeature bf = null)
        {
            GeometryIn = bf;
            Success = false;
            Log = null;
        }
        public BadFeature GeometryIn { get; set; }

        public bool Success { get; set; }
        public string Log { get; set; }

        #region OperationBasicSerializable persistence methods
        public void fromSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
        {
            // A new empty BadFeature is created and filled, so any feature already held is
            // replaced rather than updated.
            GeometryIn = new BadFeature();
            GeometryIn.fromSerialObject(shObject, shDoc);
            Success = shObject.ReadBoolean();
            Log = shObject.ReadString();
            if (Log == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}")
            {
                Log = null;
            }
        }

        public SerialHierarchicalObjectElement toSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc, ICAD3DProject cadProj)
        {
            GeometryIn.toSerialObject(shObject, shDoc, cadProj);
            shObject.Write(Success);
            if (Log == null)
            {
                shObject.Write("NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}");
            }
            else
            {
                shObject.Write(Log);
            }
            return shObject;
        }
        #endregion
    }
}
