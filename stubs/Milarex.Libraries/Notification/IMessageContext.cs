// Stand-in for Milarex.Libraries.Notification.IMessageContext (licence vendor's notification
// library, not served by any registry): the context that travels with a message sent between
// workbench sessions; the account client only passes it on.
namespace Milarex.Libraries.Notification
{
    public interface IMessageContext
    {
    }
}
