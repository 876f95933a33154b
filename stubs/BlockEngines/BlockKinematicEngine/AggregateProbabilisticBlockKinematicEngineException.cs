// Stand-in for BlockKinematicEngine.AggregateProbabilisticBlockKinematicEngineException (the block
// errors of every sample run of a probabilistic analysis, engine library not in this source).
using System;
using System.Collections.Generic;

namespace BlockKinematicEngine
{
    public class AggregateProbabilisticBlockKinematicEngineException : Exception
    {
        public AggregateProbabilisticBlockKinematicEngineException(string message, IEnumerable<ProbabilisticKinematicEngineException> probabilisticKinematicEngineExceptions) : base(message)
        {
            ProbabilisticKinematicEngineExceptions = probabilisticKinematicEngineExceptions;
        }

        public IEnumerable<ProbabilisticKinematicEngineException> ProbabilisticKinematicEngineExceptions { get; }
    }
}
