/*
 * JSON serializer settings, with a default that allows private members and keeps nulls.
 */
namespace LORRAVIA.Serialization
{
    public static class SerializerOptions
    {
        public struct Json
        {
            public bool AllowPrivate;
            public bool ExcludeNull;

            /// <summary>
            /// Default is a struct, so callers get a copy, and changing that copy leaves Default
            /// unchanged.
            /// </summary>
            public static readonly Json Default = new Json
            {
                AllowPrivate = true,
                ExcludeNull = false
            };
        }
    }
}
