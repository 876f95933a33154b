// Stand-in for devDept.Eyeshot.Translators.WritePdfParams (outside library not served by any registry): what the PDF writer would print: a viewport control's picture on a page.

namespace devDept.Eyeshot.Translators
{
    public class WritePdfParams
    {
        public WritePdfParams(Environment environment, System.Windows.Size pageSize, System.Windows.Rect printArea)
        {
            Environment = environment;
            PageSize = pageSize;
            PrintArea = printArea;
        }

        public Environment Environment { get; }

        public System.Windows.Size PageSize { get; }

        public System.Windows.Rect PrintArea { get; }
    }
}
