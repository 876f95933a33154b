/*
 * Abstract base for view option sets, with change notification from PropertyChangedRaiser.
 */
namespace LORRAVIA
{
    public abstract class ViewOptionsBase : PropertyChangedRaiser
    {

        #region Constructor
        protected ViewOptionsBase() 
        {
        }
        #endregion
    }
}
