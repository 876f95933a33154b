/*
 * Gives access to an AppActionManager through a read-only property.
 */
namespace LORRAVIA.AppActions
{
    public interface IAppActionManagerContainer
    {
        AppActionManager ActionManager { get; }
    }
}
