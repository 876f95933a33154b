// Stand-in for devDept.Serialization.FileSerializer (outside library not served by any registry): the serializer of the vendor's binary file format. The format is not read here, so the file body it holds is empty.

namespace devDept.Serialization
{
    public class FileSerializer
    {
        public FileSerializer()
        {
            FileBody = new FileBody();
        }

        public FileBody FileBody { get; }
    }
}
