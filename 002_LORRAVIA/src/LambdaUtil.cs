using System;

namespace LORRAVIA
{
    public static class LambdaUtil
    {
        /// <summary>
        /// Binds the argument now, so the returned function always calls func with this value.
        /// </summary>
        public static Func<TResult> Enclose<TArg, TResult>(Func<TArg, TResult> func, TArg arg)
        {
            var func_ = func;
            var arg_ = arg;
            return () => func_(arg_); // <- this lambda is STILL a closure
        }

        public static Action Enclose<TArg>(Action<TArg> action, TArg arg)
        {
            var action_ = action;
            var arg_ = arg;
            return () => action_(arg_); // <- this lambda is STILL a closure
        }
    }
}
