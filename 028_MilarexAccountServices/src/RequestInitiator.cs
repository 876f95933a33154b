/*
 * Marks whether a request was started by a user or automatically.
 */
namespace Milarex.AccountServices
{
    public enum RequestInitiator
    {
        User = 0,
        Automated = 1,
    }
}
