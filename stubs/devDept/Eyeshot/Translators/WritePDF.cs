// Stand-in for devDept.Eyeshot.Translators.WritePDF (outside library not served by any registry): the PDF writer of a viewport's picture. There is no picture here (nothing is drawn): no file is written.

namespace devDept.Eyeshot.Translators
{
    public class WritePDF : WriteFileAsync
    {
        public WritePDF(WritePdfParams parameters, string fileName)
            : base(fileName)
        {
        }

        public override void DoWork()
        {
            Log = "There is no drawn picture to print to PDF; " + FileName + " was not written.";
        }
    }
}
