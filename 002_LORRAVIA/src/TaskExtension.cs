/*
 * Task helpers: ShouldAwait reports whether a task is non-null and still pending, and Continue
 * wraps ConfigureAwait(false) for each task kind.
 */
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace LORRAVIA
{
    public static class TaskExtension
    {
        /// <summary>
        /// Returns false for null and for tasks that have completed, whether by success, fault or
        /// cancellation; returns true for any task still pending.
        /// </summary>
        public static bool ShouldAwait(this Task taskToAwait)
        {
            return taskToAwait != null && (
                !taskToAwait.IsCompleted || 
                taskToAwait.Status == TaskStatus.Running || 
                taskToAwait.Status == TaskStatus.WaitingToRun ||
                taskToAwait.Status == TaskStatus.WaitingForActivation);
        }

        /// <summary>
        /// Writing await t.Continue() means the continuation does not return to the captured
        /// synchronization context, so the code after it must not touch UI-bound objects.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static ConfiguredTaskAwaitable Continue(this Task t)
        {
            return t.ConfigureAwait(false);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static ConfiguredTaskAwaitable<T> Continue<T>(this Task<T> t)
        {
            return t.ConfigureAwait(false);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static ConfiguredValueTaskAwaitable Continue(this ValueTask t)
        {
            return t.ConfigureAwait(false);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static ConfiguredValueTaskAwaitable<T> Continue<T>(this ValueTask<T> t)
        {
            return t.ConfigureAwait(false);
        }
    }
}
