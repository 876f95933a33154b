/*
 * Builds the readable log of kinematic-analysis failures, appending to LogText and recording how
 * many distinct blocks failed. The deterministic method walks one aggregate of per-block
 * exceptions. The probabilistic method walks one such aggregate per sample run. Both set
 * NumErrorBlocks rather than adding to it, so the last call that logs errors decides the count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BlockKinematicEngine;

namespace JointBlock_Model.Model.Results
{
    public class KinematicEngineErrorLog
    {
        public KinematicEngineErrorLog()
        {
            LogText = "Kinematics Computation Log:\n\n\n";
            NumErrorBlocks = 0;
        }

        public string LogText { get; set; }

        public int NumErrorBlocks { get; set; }

        public void GenerateLogTextSuccess()
        {
            LogText += "Success";
        }

        public void GenerateLogTextDeterministicBlockErrors(AggregateSuccessiveFailureBlockKinematicEngineException aggregateSuccessiveFailureException, bool isSuccessiveFailure, Dictionary<string, int> blockID2ModelerBlockID)
        {
            // A null or empty aggregate appends nothing and leaves NumErrorBlocks as it was;
            // success text only comes from GenerateLogTextSuccess.
            if (aggregateSuccessiveFailureException == null || aggregateSuccessiveFailureException.BlockEngineExceptions == null ||
                !aggregateSuccessiveFailureException.BlockEngineExceptions.Any())
            {
                return;
            }

            LogText += $"{aggregateSuccessiveFailureException.Message}\n\n\n";
            if (isSuccessiveFailure)
            {
                LogText += $"Errors encountered in Failure Iteration: {aggregateSuccessiveFailureException.FailureIteration.ToString()}\n\n\n";
            }

            // The set counts each block once. Exceptions for blocks A, B and A give three logged
            // entries but a count of 2.
            HashSet<string> errorBlocks = new HashSet<string>(aggregateSuccessiveFailureException.BlockEngineExceptions.Count());
            foreach (var blockKinematicEngineException in aggregateSuccessiveFailureException.BlockEngineExceptions)
            {
                // The BlockID must be present in blockID2ModelerBlockID and each exception needs
                // an InnerException, or the indexer or the dereference on the next line throws.
                LogText += $"Block {blockID2ModelerBlockID[blockKinematicEngineException.BlockID]}: {blockKinematicEngineException.Message}\n";
                LogText += $"\t{blockKinematicEngineException.InnerException.Message}\n\n\n";
                errorBlocks.Add(blockKinematicEngineException.BlockID);
            }

            NumErrorBlocks = errorBlocks.Count;
        }

        public void GenerateLogTextProbabilisticBlockErrors(AggregateProbabilisticBlockKinematicEngineException aggregateProbabilisticException, bool isSuccessiveFailure, Dictionary<string, int> blockID2ModelerBlockID)
        {
            if (aggregateProbabilisticException == null || aggregateProbabilisticException.ProbabilisticKinematicEngineExceptions == null ||
                !aggregateProbabilisticException.ProbabilisticKinematicEngineExceptions.Any())
            {
                return;
            }
            LogText += aggregateProbabilisticException.Message;

            // One set spans all samples, so a block that fails in 3 of 100 sample runs still
            // counts as 1.
            HashSet<string> errorBlocks = new HashSet<string>(aggregateProbabilisticException.ProbabilisticKinematicEngineExceptions.Count());
            foreach (var probaKinematicException in aggregateProbabilisticException.ProbabilisticKinematicEngineExceptions)
            {
                // Each sample run gets its own header. The block lines that follow show only the
                // modeler ID, without the "Block " prefix.
                LogText += "Sample Run:\n\n\n";
                if (isSuccessiveFailure)
                {
                    LogText += $"Errors encountered in Failure Iteration: {probaKinematicException.AggregateSuccessiveFailureBlockKinematicEngineException.FailureIteration.ToString()}\n\n\n";
                }
                foreach (var blockKinematicEngineException in probaKinematicException.AggregateSuccessiveFailureBlockKinematicEngineException.BlockEngineExceptions)
                {
                    LogText += $"{blockID2ModelerBlockID[blockKinematicEngineException.BlockID]}: {blockKinematicEngineException.Message}\n";
                    LogText += $"\t{blockKinematicEngineException.InnerException.Message}\n\n\n";
                    errorBlocks.Add(blockKinematicEngineException.BlockID);
                }
            }

            NumErrorBlocks = errorBlocks.Count;
        }
    }
}
