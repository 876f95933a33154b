// Stand-in for devDept.Graphics.TextureBase (outside library not served by any registry): a graphics device texture; none is ever uploaded here.
using System;

namespace devDept.Graphics
{

    public class TextureBase : IDisposable
    {
        /// <summary>Whether the texture is held by a graphics device; it never is.</summary>
        public bool IsValid()
        {
            return false;
        }

        /// <summary>The colour of the texture's first pixel.</summary>
    public System.Drawing.Color FirstPixelColor { get; set; }

    public void Dispose()
        {
        }
    }
}
