// Stand-in for DevExpress.Xpf.Core.Native.WpfSvgRenderer (outside library not served by any
// registry): the vendor's SVG renderer is not available, so making an image from an SVG file
// always fails with NotSupportedException (callers fall back to their bitmap icons).
using System;
using System.Windows.Media;

namespace DevExpress.Xpf.Core.Native
{
    public static class WpfSvgRenderer
    {
        public static ImageSource CreateImageSource(Uri uri, params object[] options)
        {
            throw new NotSupportedException("SVG images cannot be rendered: " + uri);
        }
    }
}
