/*
 * Contract for block model parameters: binary write, binary read, CSV text.
 */
using System.IO;

namespace BlockModel
{
    public interface IBlockModelParameters
    {
        void Serialize(BinaryWriter w);

        void Deserialize(BinaryReader r);

        string CreateCSVString();
    }
}
