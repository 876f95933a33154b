/*
 * Builds a property tree for a project, or returns a stats map.
 */
namespace LORRAVIA
{
    public interface IRFCProperty
    {
        RFCPropertyTree buildTree(IStagedProject proj);
    }
    public interface IRFCStatsProperty
    {
        StatsDictionary GetStatsMap();
    }
}
