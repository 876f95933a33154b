/*
 * Turns selected segment indices into vertex indices to move. Segment i moves vertices i and i+1,
 * wrapping to 0 past the end, so with 4 vertices segment 3 moves vertices 3 and 0.
 */
using System.Collections.Generic;

namespace LORRAVIA
{
    public class TranslateableSegments : TranslateableVertices
    {
        public TranslateableSegments(Dictionary<Polyline2DNode, HashSet<int>> segmentsToTranslate)
        {
            // New sets replace each entry, so the caller's sets are left as they were.
            var verticesToMove = new Dictionary<Polyline2DNode, HashSet<int>>(segmentsToTranslate);
            foreach (var entry in segmentsToTranslate)
            {
                //Add the next vertex for each edge to be transformed
                var newPts = new HashSet<int>();
                foreach (var ptIndex in entry.Value)
                {
                    newPts.Add(ptIndex);
                    if (ptIndex + 1 == entry.Key.Polyline.GetNumVertices())
                    {
                        newPts.Add(0);
                    }
                    else
                    {
                        newPts.Add(ptIndex + 1);
                    }
                }
                verticesToMove[entry.Key] = newPts;
            }
            initializeData(verticesToMove);
        }

    }
}
