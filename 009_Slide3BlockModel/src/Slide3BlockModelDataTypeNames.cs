/*
 * Supplies one shared Slide3BlockModelDataTypeNames instance, created on first use. Lazy's default
 * mode runs creation once across threads, and the private constructor stops the holder class being
 * instantiated.
 */
using System;

namespace Slide3BlockModel
{
    public class Slide3BlockModelDataTypeNames : BlockModel.BlockModelDataTypeNames
    {
    }

    public sealed class Slide3BlockModelDataTypeNamesSingleton
    {

        private static readonly Lazy<Slide3BlockModelDataTypeNames> lazy =
            new Lazy<Slide3BlockModelDataTypeNames>(() => new Slide3BlockModelDataTypeNames());

        public static Slide3BlockModelDataTypeNames Instance { get { return lazy.Value; } }

        private Slide3BlockModelDataTypeNamesSingleton()
        {
        }
    }
}
