using LORRAVIA;
using System;

namespace RS3
{
    /// <summary>
    /// A stress grid box and an jagged array of doubles. Instead of passing the two around, we
    /// just create this class. The array has a 1:1 correspondence with the field points of the given 
    /// StressGridBoxFieldPointNode.
    /// </summary>
    public class RS3StressGridBoxInterpolator : StressGridBoxInterpolator
    {
        RegionOfInterestNode _regionOfInterest { get { return _stressGridBox as RegionOfInterestNode; } }

        protected override bool initialCheckPassed()
        {
            return true;
        }

        protected override bool pointResultAvailable(int index)
        {
            // Point results count as available only when their data type matches the type being
            // interpolated; a missing region or result set gives false.
            return _regionOfInterest?.PointResults?.Item1 == DataTypeToInterpolate;
        }

        protected override double getPointResult(int index)
        {
            // Assumes pointResultAvailable returned true first, because there is no null check
            // here.
            return _regionOfInterest.PointResults.Item3[index];
        }

        protected override bool isNullValue(double val)
        {
            // Positive or negative double.MaxValue is treated as a no-data marker.
            return Math.Abs(val) == double.MaxValue;
        }

        public RS3StressGridBoxInterpolator(StressGridBoxFieldPointNode stressGridBox) 
          : base(stressGridBox)            
        {         
        }

        public override bool InterpolationIsInitializedForStage(LORRAVIA.Stage currentStage)
        {
            return _regionOfInterest?.PointResults?.Item2 == currentStage;
        }

        public override void InitializeInterpolationForStage(string stageName, LORRAVIA.CAD3DProject proj, LORRAVIA.Stage currentStage)
        {
            // Initialisation only checks whether the stored point results belong to this stage;
            // the result is not used.
            InterpolationIsInitializedForStage(currentStage);
        }
    }
}
