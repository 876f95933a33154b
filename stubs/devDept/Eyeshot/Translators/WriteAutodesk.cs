// Stand-in for devDept.Eyeshot.Translators.WriteAutodesk (outside library not served by any registry): the DWG/DXF writer. Writing those files takes a CAD kernel this stand-in does not have: no file is written.

namespace devDept.Eyeshot.Translators
{
    public class WriteAutodesk : WriteFileAsync
    {
        public enum formatType
        {
            Dxfv2000,
            DwgR2004,
        }

        public WriteAutodesk(WriteAutodeskParams parameters, string fileName)
            : base(fileName)
        {
        }

        public override void DoWork()
        {
            Log = "DWG and DXF files are not written by this stand-in; " + FileName + " was not written.";
        }
    }
}
