/*
 * Contract for objects that expose a single read-only material PropertyData.
 */
namespace LORRAVIA
{
    public interface IMaterialPropertySource
    {
        PropertyData MaterialProperty {get;}
    }
}
