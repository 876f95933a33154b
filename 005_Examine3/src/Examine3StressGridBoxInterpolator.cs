/*
 * Feeds the field point results of one stress grid box to the base StressGridBoxInterpolator, one
 * stage at a time. InitializeInterpolationForStage finds the project's cached results for a stage
 * and keeps the point-index-to-result map stored under the box's UID. The hooks then narrow that
 * data step by step: initialCheckPassed picks the stage's map into _stageResults,
 * pointResultAvailable picks one point into _pointResults, and getPointResult reads the requested
 * value from it. Each step depends on the field that the step before it set.
 */
using System.Collections.Generic;
using LORRAVIA;
namespace Examine3
{
    public class Examine3StressGridBoxInterpolator : StressGridBoxInterpolator
    {
        private Dictionary<int, FieldPointNodalResult> _stageResults;
        private FieldPointNodalResult _pointResults;
        private Dictionary<LORRAVIA.Stage, Dictionary<int, FieldPointNodalResult>> _stressGridResults;

        protected override bool initialCheckPassed()
        {
            // Needs _stressGridResults to exist, and only InitializeInterpolationForStage creates
            // it.
            return _stressGridResults.TryGetValue(StageToInterpolate, out _stageResults);
        }

        protected override bool pointResultAvailable(int index)
        {
            return _stageResults.TryGetValue(index, out _pointResults);
        }

        protected override double getPointResult(int a)
        {
            // The data type is cast through int, so both enums must give a type the same numeric
            // value.
            return _pointResults.GetResult((SOLID_DATA_TYPES)(int)DataTypeToInterpolate);
        }

        protected override bool isNullValue(double val)
        {
            // NaN marks a value the results do not have.
            return val.IsNaN();
        }

        public Examine3StressGridBoxInterpolator(StressGridBoxFieldPointNode stressGridBox) : base(stressGridBox) { }

        public override bool InterpolationIsInitializedForStage(Stage currentStage)
        {
            
            if (_stressGridResults == null)
            {
                return false;
            }

            return _stressGridResults.ContainsKey(currentStage);
        }

        public override void InitializeInterpolationForStage(string uid, CAD3DProject project, Stage currentStage)
        {

            // Returning early keeps the later Add from receiving a stage key it already holds.
            if (InterpolationIsInitializedForStage(currentStage))
            {
                return;
            }

            if (_stressGridResults == null)
            {
                _stressGridResults = new Dictionary<Stage, Dictionary<int, FieldPointNodalResult>>();
            }

            ResultsForStage stageResults;
            if ((project as Examine3Project).CachedResults.StagedResults.TryGetValue(currentStage, out stageResults))
            {
                Dictionary<int, FieldPointNodalResult> results;
                // If the stage or UID has no results, nothing is stored. The stage then still
                // reports as uninitialized, and a later call looks again.
                if (stageResults?.FieldPoints?.FieldPointResultMap != null && stageResults.FieldPoints.FieldPointResultMap.TryGetValue(uid, out results))
                {
                    _stressGridResults.Add(currentStage, results);
                }
            }

        }
    }
}
