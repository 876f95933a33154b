/*
 * Exposes optional alternative view options and whether they are available.
 */
namespace LORRAVIA 
{
    public interface IAlternativeViewOptionsProvidable
    {
        IAlternativeViewDisplayable AlternativeViewOptions { get; set; }
        bool AlternativeViewOptionsAvailable { get; }
    }

}
