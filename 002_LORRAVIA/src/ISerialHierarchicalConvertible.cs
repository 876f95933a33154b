/*
 * Round-trip contract for hierarchical serialization: toSerialObject returns an element, and
 * fromSerialObject reads one. Both are given the document with its metadata.
 */
namespace LORRAVIA
{
    public interface ISerialHierarchicalConvertible
    {
        SerialHierarchicalObjectElement toSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc);
        void fromSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc);
    }
    /// <summary>
    /// Has no access modifier, so it is internal to its assembly.
    /// </summary>
    interface ISerialHierarchicalObjectForWriting
    {
        void endWriteThis();
    }
}
