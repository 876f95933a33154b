// Stand-in for BlockGenerator.BlockEngineException (a failed block generator run, engine library
// not in this source): the message and the exception of the generator process behind it.
using System;

namespace BlockGenerator
{
    public class BlockEngineException : Exception
    {
        public BlockEngineException(string message, Exception blockEngineProcessException) : base(message, blockEngineProcessException)
        {
            BlockEngineProcessException = blockEngineProcessException;
        }

        public Exception BlockEngineProcessException { get; }
    }
}
