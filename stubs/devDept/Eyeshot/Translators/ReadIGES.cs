// Stand-in for devDept.Eyeshot.Translators.ReadIGES (outside library not served by any registry): the IGES reader. Reading IGES takes a CAD kernel this stand-in does not have: it reports no entities.
using devDept.Eyeshot.Entities;

namespace devDept.Eyeshot.Translators
{

    public class ReadIGES : ReadFileAsync
    {
        public ReadIGES(string fileName)
            : base(fileName)
        {
        }

        public override void DoWork()
        {
            Entities = new Entity[0];
            Log = "IGES files are not read by this stand-in; no entities were read.";
        }
    }
}
