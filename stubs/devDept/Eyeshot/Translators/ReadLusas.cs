// Stand-in for devDept.Eyeshot.Translators.ReadLusas (outside library not served by any registry): the LUSAS model reader. That proprietary model format is not read here: it reports no entities.
using devDept.Eyeshot.Entities;

namespace devDept.Eyeshot.Translators
{

    public class ReadLusas : ReadFileAsync
    {
        public ReadLusas(string fileName)
            : base(fileName)
        {
        }

        public override void DoWork()
        {
            Entities = new Entity[0];
            Log = "LUSAS model files are not read by this stand-in; no entities were read.";
        }
    }
}
