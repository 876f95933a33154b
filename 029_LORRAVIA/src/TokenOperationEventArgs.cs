/*
 * Carries one token operation: the kind of action, plus the index and token before and after it.
 */
namespace LORRAVIA
{
    public class TokenOperationEventArgs
    {
        public TokenOperationType Action { get; }

        public int OldIndex { get; }

        public object OldToken { get; }

        public int NewIndex { get; }

        public object NewToken { get; }

        /// <summary>
        /// Every property is get-only and set here once, so an instance cannot change after
        /// construction.
        /// </summary>
        public TokenOperationEventArgs(TokenOperationType action, int oldIndex, object oldToken, int newIndex, object newToken)
        {
            Action = action;
            OldIndex = oldIndex;
            OldToken = oldToken;
            NewIndex = newIndex;
            NewToken = newToken;
        }
    }
}
