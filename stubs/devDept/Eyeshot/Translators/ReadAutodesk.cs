// Stand-in for devDept.Eyeshot.Translators.ReadAutodesk (outside library not served by any registry): the DWG/DXF reader. Reading those files takes a CAD kernel this stand-in does not have: it reports no entities.
using devDept.Eyeshot.Entities;

namespace devDept.Eyeshot.Translators
{

    public class ReadAutodesk : ReadFileAsync
    {
        public enum hatchImportType
        {
            Associative,
            Exploded,
            Skip,
        }

        public ReadAutodesk(string fileName, string password = null, bool fixErrors = false, hatchImportType hatchImportMode = hatchImportType.Associative)
            : base(fileName)
        {
        }

        public override void DoWork()
        {
            Entities = new Entity[0];
            Log = "DWG and DXF files are not read by this stand-in; no entities were read.";
        }
    }
}
