using System;

namespace LORRAVIA
{
    /// <summary>
    /// Allows adding URLs to an enum value.
    /// </summary>
    public class URLAttribute : Attribute
    {
        public readonly String URL;

        public URLAttribute(String url)
        {
            URL = url;
        }
    }
}
