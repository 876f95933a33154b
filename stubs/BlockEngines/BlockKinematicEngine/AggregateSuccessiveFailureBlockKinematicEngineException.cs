// Stand-in for BlockKinematicEngine.AggregateSuccessiveFailureBlockKinematicEngineException (the
// block errors of one kinematic engine run, engine library not in this source): the failures and
// the failure iteration they happened in.
using System;
using System.Collections.Generic;

namespace BlockKinematicEngine
{
    public class AggregateSuccessiveFailureBlockKinematicEngineException : Exception
    {
        public AggregateSuccessiveFailureBlockKinematicEngineException(string message, int failureIteration, IEnumerable<BlockKinematicEngineException> blockEngineExceptions) : base(message)
        {
            FailureIteration = failureIteration;
            BlockEngineExceptions = blockEngineExceptions;
        }

        public int FailureIteration { get; }

        public IEnumerable<BlockKinematicEngineException> BlockEngineExceptions { get; }
    }
}
