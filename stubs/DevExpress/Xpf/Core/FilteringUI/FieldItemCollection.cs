// Stand-in for the field list of DevExpress.Xpf.Core.FilteringUI.QueryFieldsEventArgs (outside
// library not served by any registry): the fields of a filter editor, found by name.
using System.Collections.ObjectModel;
using System.Linq;

namespace DevExpress.Xpf.Core.FilteringUI
{
    public class FieldItemCollection : Collection<FieldItem>
    {
        /// <summary>The field named fieldName, or null.</summary>
        public FieldItem this[string fieldName]
        {
            get { return this.FirstOrDefault(f => f.FieldName == fieldName); }
        }
    }
}
