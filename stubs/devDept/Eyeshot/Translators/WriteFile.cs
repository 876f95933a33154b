// Stand-in for devDept.Eyeshot.Translators.WriteFile (outside library not served by any registry): the writer of the vendor's own binary file format. That format is not written here: no file is written.
using devDept.Serialization;

namespace devDept.Eyeshot.Translators
{

    public class WriteFile : WriteFileAsync
    {
        public WriteFile(WriteFileParams parameters, string fileName, FileSerializer serializer = null)
            : base(fileName)
        {
        }

        public override void DoWork()
        {
            Log = "The vendor's binary file format is not written by this stand-in; " + FileName + " was not written.";
        }
    }
}
