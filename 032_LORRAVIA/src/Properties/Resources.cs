namespace LORRAVIA.Properties
{
    using System.Globalization;
    using System.Resources;

    /// <summary>
    /// The part's resources: the GLSL sources of the contour and topographic shaders, embedded as
    /// LORRAVIA.Properties.Resources. This checkout carries no such resource file, so a resource that
    /// is missing reads as null (the renderers then report that their shader did not compile).
    /// </summary>
    internal class Resources
    {
        private static ResourceManager resourceMan;

        private static CultureInfo resourceCulture;

        internal Resources()
        {
        }

        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new ResourceManager("LORRAVIA.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static CultureInfo Culture
        {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        internal static byte[] ContourVertexShader => GetObject("ContourVertexShader") as byte[];

        internal static byte[] ContourFragmentShader => GetObject("ContourFragmentShader") as byte[];

        internal static byte[] PhongVertexShader => GetObject("PhongVertexShader") as byte[];

        internal static byte[] PhongFragmentShader => GetObject("PhongFragmentShader") as byte[];

        internal static string TopographicVertexShader => GetObject("TopographicVertexShader") as string;

        internal static string TopographicFragmentShader => GetObject("TopographicFragmentShader") as string;

        private static object GetObject(string name)
        {
            try
            {
                return ResourceManager.GetObject(name, resourceCulture);
            }
            catch (MissingManifestResourceException)
            {
                return null;
            }
        }
    }
}
