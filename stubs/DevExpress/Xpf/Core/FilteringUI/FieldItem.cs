// Stand-in for a field of DevExpress.Xpf.Core.FilteringUI.QueryFieldsEventArgs (outside library
// not served by any registry): one field a filter editor offers.
namespace DevExpress.Xpf.Core.FilteringUI
{
    public class FieldItem
    {
        public FieldItem(string fieldName)
        {
            FieldName = fieldName;
        }

        public string FieldName { get; }
    }
}
