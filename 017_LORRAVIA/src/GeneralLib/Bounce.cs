namespace GeneralLib
{
    /// <summary>
    /// One step of a trampolined recursion: either the argument for the next step or the final
    /// result.
    /// </summary>
    public class Bounce<T, TResult>
    {
        internal Bounce(bool hasResult, T param, TResult result)
        {
            HasResult = hasResult;
            Param = param;
            Result = result;
        }

        internal bool HasResult { get; }

        internal T Param { get; }

        internal TResult Result { get; }
    }
}
