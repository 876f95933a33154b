/*
 * Lets arc-circle code log a start event and look up helpers by id.
 */
namespace LORRAVIA
{
    public interface IArcCircleEventHandler
    {
        void LogArcCircleStart(ArcCircleHelper helper, string event_id);

        ArcCircleHelper LookupArcCircleHelper(string id);
    }
}
