/*
 * Publishes the account services API version as one integer constant.
 */
using System.Runtime.CompilerServices;

namespace Milarex.AccountServices
{
    public static class API
    {
        public const int Version = 1;
    }
}
