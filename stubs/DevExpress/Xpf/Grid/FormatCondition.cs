// Stand-in for DevExpress.Xpf.Grid.FormatCondition (outside library not served by any registry):
// a rule that formats the cells (or rows) whose values meet Expression.
namespace DevExpress.Xpf.Grid
{
    public class FormatCondition
    {
        public string FieldName { get; set; }

        public string Expression { get; set; }

        public string PredefinedFormatName { get; set; }

        public bool ApplyToRow { get; set; }
    }
}
