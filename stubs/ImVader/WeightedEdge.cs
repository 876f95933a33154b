// Stand-in for WeightedEdge (outside library not served by any registry): a directed edge between
// two vertex ids with a weight, which may be changed after the edge is added to a graph.
namespace ImVader
{
    public class WeightedEdge
    {
        public WeightedEdge(int from, int to, double weight)
        {
            From = from;
            To = to;
            Weight = weight;
        }

        public int From { get; }

        public int To { get; }

        public double Weight { get; set; }
    }
}
