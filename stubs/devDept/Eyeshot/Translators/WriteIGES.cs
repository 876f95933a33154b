// Stand-in for devDept.Eyeshot.Translators.WriteIGES (outside library not served by any registry): the IGES writer. Writing IGES takes a CAD kernel this stand-in does not have: no file is written.

namespace devDept.Eyeshot.Translators
{
    public class WriteIGES : WriteFileAsync
    {
        public WriteIGES(WriteParamsWithUnits parameters, string fileName)
            : base(fileName)
        {
        }

        public override void DoWork()
        {
            Log = "IGES files are not written by this stand-in; " + FileName + " was not written.";
        }
    }
}
