/*
 * Declares a settable flag for whether face plates are attached.
 */
namespace LORRAVIA
{
    public interface IBoltFacePlate
    {
        bool IsAttachedFacePlates { get; set; }
    }
}
