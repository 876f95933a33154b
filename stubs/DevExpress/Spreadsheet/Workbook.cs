// Stand-in for the document of a DevExpress spreadsheet (outside library not served by any
// registry): its worksheets.
using System.Collections.Generic;

namespace DevExpress.Spreadsheet
{
    public class Workbook
    {
        public Workbook()
        {
            Worksheets = new List<Worksheet> { new Worksheet("Sheet1") };
        }

        public IList<Worksheet> Worksheets { get; }
    }
}
