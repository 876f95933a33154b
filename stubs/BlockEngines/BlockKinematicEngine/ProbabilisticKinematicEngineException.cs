// Stand-in for BlockKinematicEngine.ProbabilisticKinematicEngineException (the block errors of one
// sample run of a probabilistic analysis, engine library not in this source).
using System;

namespace BlockKinematicEngine
{
    public class ProbabilisticKinematicEngineException : Exception
    {
        public ProbabilisticKinematicEngineException(AggregateSuccessiveFailureBlockKinematicEngineException aggregateSuccessiveFailureException) : base(aggregateSuccessiveFailureException?.Message, aggregateSuccessiveFailureException)
        {
            AggregateSuccessiveFailureBlockKinematicEngineException = aggregateSuccessiveFailureException;
        }

        public AggregateSuccessiveFailureBlockKinematicEngineException AggregateSuccessiveFailureBlockKinematicEngineException { get; }
    }
}
