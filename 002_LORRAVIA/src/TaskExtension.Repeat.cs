/*
 * Helpers for awaiting: a test for whether a task still needs awaiting, and shorthand for
 * ConfigureAwait(false) on Task, Task<T>, ValueTask and ValueTask<T>.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;


namespace LORRAVIA
{
    public static class TaskExtension
    {
        /// <summary>
        /// Returns true only for a non-null task that is not completed. The listed statuses are all
        /// incomplete ones, so the result equals task != null &amp;&amp; !IsCompleted, and a
        /// faulted or canceled task gives false.
        /// </summary>
        public static Boolean ShouldAwait(this Task taskToAwait)
        {
            return (taskToAwait != null && ( (taskToAwait.IsCompleted == false) || 
                                             (taskToAwait.Status == TaskStatus.Running) ||
                                             (taskToAwait.Status == TaskStatus.WaitingToRun) ||
                                             (taskToAwait.Status == TaskStatus.WaitingForActivation)   )
                    );
        }


        /// <summary>
        /// Used as await t.Continue(); code after the await then does not resume on the captured
        /// synchronization context, such as the WPF dispatcher thread.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static ConfiguredTaskAwaitable Continue(this Task t)
        {
            return t.ConfigureAwait(continueOnCapturedContext: false);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static ConfiguredTaskAwaitable<T> Continue<T>(this Task<T> t)
        {
            return t.ConfigureAwait(continueOnCapturedContext: false);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static ConfiguredValueTaskAwaitable Continue(this ValueTask t)
        {
            return t.ConfigureAwait(continueOnCapturedContext: false);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static ConfiguredValueTaskAwaitable<T> Continue<T>(this ValueTask<T> t)
        {
            return t.ConfigureAwait(continueOnCapturedContext: false);
        }
    }

}
