// Stand-in for devDept.Eyeshot.Translators.WriteSTEP (outside library not served by any registry): the STEP writer. Writing STEP takes a CAD kernel this stand-in does not have: no file is written.

namespace devDept.Eyeshot.Translators
{
    public class WriteSTEP : WriteFileAsync
    {
        public WriteSTEP(WriteParamsWithUnits parameters, string fileName)
            : base(fileName)
        {
        }

        public override void DoWork()
        {
            Log = "STEP files are not written by this stand-in; " + FileName + " was not written.";
        }
    }
}
