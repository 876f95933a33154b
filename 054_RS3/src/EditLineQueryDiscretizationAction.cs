/*
 * Undoable edit that changes how a polyline query node is sampled, switching between the new
 * sample type and count and the ones the node had when the action was built.
 */
using LORRAVIA;


using static LORRAVIA.PolylineQueryNode;

namespace RS3
{
    public class EditLineQueryDiscretizationAction : UndoableAction
    {
        PolylineQueryNode _lineQueryNode;

        PolylineQueryNode.SampleType _newSampleType;

        PolylineQueryNode.SampleType _oldSampleType;

        int _newNumSamples;

        int _oldNumSamples;

        public EditLineQueryDiscretizationAction(PolylineQueryNode lineQueryNode, PolylineQueryNode.SampleType sampleType, int numSamples)
            : base("Editing " + lineQueryNode.Name)
        {
            _lineQueryNode = lineQueryNode;

            _newSampleType = sampleType;
            // The old values are read here, so the action must be constructed before the node is
            // changed; Undo restores exactly these.
            _oldSampleType = _lineQueryNode.SampleGenerationLocation;

            _newNumSamples = numSamples;
            _oldNumSamples = _lineQueryNode.NumSamples;

            Affects["Mesh"] = false;
            Affects["Zones"] = false;
            // Only time queries mark results as affected.
            Affects["Results"] = _lineQueryNode.Role == CAD3DGraph.TIME_QUERY_ROLE;
        }

        public override bool Do()
        {
            return updateDiscretization(_newSampleType, _newNumSamples);
        }

        public override bool Undo()
        {
           return updateDiscretization(_oldSampleType, _oldNumSamples);
        }

        private bool updateDiscretization(PolylineQueryNode.SampleType sampleType, int numSamples)
        {
            var success = false;
            // A nonpositive sample count is rejected unless sampling is evenly spaced per segment;
            // on rejection the node is left untouched and Do or Undo returns false.
            if (numSamples > 0 || sampleType == SampleType.EVENLY_SPACED_PER_SEGMENT)
            {
                _lineQueryNode.Rediscretize(sampleType, numSamples);
                _lineQueryNode.ForceRecompute();
                _lineQueryNode.SuggestEvaluateLabels();

                success = true;
            }
            return success;
        }
    }
}
