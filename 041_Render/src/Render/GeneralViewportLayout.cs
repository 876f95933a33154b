/*
 * Sealed BaseViewportLayout that adds nothing beyond a parameterless constructor.
 */
namespace Render 
{
    public sealed class GeneralViewportLayout :
BaseViewportLayout
    {
        public GeneralViewportLayout()
        {
        }
    }
}
