// Stand-in for DevExpress.Xpf.Core.DXImageOffice2013Extension (outside library not served by any
// registry): the vendor's image gallery is not available, so the named image resolves to nothing.
using System;
using System.Windows.Markup;

namespace DevExpress.Xpf.Core
{
    public class DXImageOffice2013Extension : MarkupExtension
    {
        /// <summary>Path of the image inside the vendor's gallery, e.g. "Icon16x16Extended/Name_16x16.png".</summary>
        public string Image { get; set; }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return null;
        }
    }
}
