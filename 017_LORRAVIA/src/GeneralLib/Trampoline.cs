using System;

namespace GeneralLib
{
    /// <summary>
    /// Runs a recursion as a loop: each step returns a Bounce that either asks for another step
    /// with a new argument or ends with a result, so deep walks do not grow the call stack.
    /// </summary>
    public static class Trampoline
    {
        public static Bounce<T, TResult> Recurse<T, TResult>(T arg)
        {
            return new Bounce<T, TResult>(false, arg, default(TResult));
        }

        public static Bounce<T, TResult> AndRecurse<T, TResult>(T arg)
        {
            return Recurse<T, TResult>(arg);
        }

        public static Bounce<T, TResult> ReturnResult<T, TResult>(TResult result)
        {
            return new Bounce<T, TResult>(true, default(T), result);
        }

        public static Bounce<T, TResult> AndStop<T, TResult>(TResult result)
        {
            return ReturnResult<T, TResult>(result);
        }

        /// <summary>
        /// Calls the step function until one step returns a result.
        /// </summary>
        public static Func<T, TResult> MakeTrampoline<T, TResult>(this Func<T, Bounce<T, TResult>> function)
        {
            return arg =>
            {
                var bounce = function(arg);
                while (!bounce.HasResult)
                {
                    bounce = function(bounce.Param);
                }
                return bounce.Result;
            };
        }
    }
}
