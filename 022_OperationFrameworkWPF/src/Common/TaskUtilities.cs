/*
 * Awaits a task and hands any exception it throws to the caller's handler instead of letting it
 * propagate.
 */
using System;
using System.Threading.Tasks;

namespace OperationFrameworkWPF.Common
{
    public static class TaskUtilities
    {
        public static async Task FireAndForgetSafeAsync(Task task, Action<Exception> errorHandler)
        {
            try
            {
                await task;
            }
            catch (Exception exception)
            {
                // Unless the handler itself throws, the returned task completes normally.
                errorHandler(exception);
            }
        }
    }
}
