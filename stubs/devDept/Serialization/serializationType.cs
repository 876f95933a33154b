// Stand-in for devDept.Serialization.serializationType (outside library not served by any registry): how a file of the vendor's binary format is stored.

namespace devDept.Serialization
{
    public enum serializationType
    {
        Standard,
        Compressed,
    }
}
