// Stand-in for DevExpress.Xpf.Core.FilteringUI.QueryFieldsEventArgs (outside library not served by
// any registry): the fields a filter editor offers; a handler may reorder or remove them.
using System;

namespace DevExpress.Xpf.Core.FilteringUI
{
    public class QueryFieldsEventArgs : EventArgs
    {
        public QueryFieldsEventArgs(FieldItemCollection fields)
        {
            Fields = fields;
        }

        public FieldItemCollection Fields { get; }
    }
}
