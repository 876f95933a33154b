/*
 * Contract for objects that apply their own default transparency when asked.
 */
namespace LORRAVIA
{
    public interface IHasCustomDefaultTransparency
    {
        void ApplyDefaultTransparency();
    }
}
