/*
 * Error type for app action operations; its internal constructor limits creation to this assembly.
 */
using System;

namespace LORRAVIA.AppActions
{
    public sealed class AppActionException : Exception
    {
        internal AppActionException(string message) : base(message)
        {
        }
    }
}
