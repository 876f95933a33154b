// Stand-in for devDept.Eyeshot.Translators.ReadFile (outside library not served by any registry): the reader of the vendor's own binary file format. That format is not read here: the reader reports no entities and an empty file body.
using devDept.Eyeshot.Entities;
using devDept.Serialization;

namespace devDept.Eyeshot.Translators
{

    public class ReadFile : ReadFileAsync
    {
        public ReadFile(string fileName)
            : this(fileName, false, contentType.GeometryAndTessellation)
        {
        }

        public ReadFile(string fileName, bool checkVersion, contentType content)
            : base(fileName)
        {
            FileSerializer = new FileSerializer();
        }

        public FileSerializer FileSerializer { get; }

        public override void DoWork()
        {
            Entities = new Entity[0];
            Log = "The vendor's binary file format is not read by this stand-in; no entities were read.";
        }
    }
}
