// Stand-in for DevExpress.Xpf.Spreadsheet.Settings (outside library not served by any registry):
// the options of a SpreadsheetControl.
namespace DevExpress.Xpf.Spreadsheet
{
    public class Settings
    {
        public BehaviorSettings Behavior { get; set; }
    }
}
