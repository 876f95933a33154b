// Stand-in for devDept.Eyeshot.Translators.ReadSTEP (outside library not served by any registry): the STEP reader. Reading STEP takes a CAD kernel this stand-in does not have: it reports no entities.
using devDept.Eyeshot.Entities;

namespace devDept.Eyeshot.Translators
{

    public class ReadSTEP : ReadFileAsync
    {
        public ReadSTEP(string fileName)
            : base(fileName)
        {
        }

        public override void DoWork()
        {
            Entities = new Entity[0];
            Log = "STEP files are not read by this stand-in; no entities were read.";
        }
    }
}
