// Stand-in for DevExpress.Xpf.Spreadsheet.BehaviorSettings (outside library not served by any
// registry): what the user may do in a SpreadsheetControl.
namespace DevExpress.Xpf.Spreadsheet
{
    public class BehaviorSettings
    {
        public bool ShowStandardContextMenu { get; set; }
    }
}
