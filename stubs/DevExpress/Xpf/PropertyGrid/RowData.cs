// Stand-in for DevExpress.Xpf.PropertyGrid.RowData (outside library not served by any registry):
// a row of a property grid and the value it edits.
namespace DevExpress.Xpf.PropertyGrid
{
    public class RowData
    {
        public object Value { get; set; }

        /// <summary>The path of the edited property from the grid's object, e.g. "Owner.Property".</summary>
        public string FullPath { get; set; }
    }
}
