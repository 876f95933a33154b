/*
 * Keeps stages in a SortedSet ordered by the project's own stage order. The comparer returns -1
 * for lessThan, 0 for lessThanOrEqual and 1 otherwise.
 */
using System.Collections.Generic;

namespace LORRAVIA
{
    public class StageComparer : IComparer<Stage>
    {
        private IStagedProject proj;

        public StageComparer(IStagedProject proj_)
        {
            proj = proj_;
        }
        public int Compare(Stage x, Stage y)
        {
            if (proj.lessThan(x, y))
            {
                return -1;
            } 
            else if (proj.lessThanOrEqual(x, y))
            {
                // Reached only when x is not less than y but is less than or equal to it.
                // SortedSet treats that as a duplicate and keeps only the first stage.
                return 0;
            } 
            else 
            {
                return 1;
            }
        }
    }
    public class SortedStageSet : SortedSet<Stage>
    {
        public SortedStageSet(IStagedProject stagedProject) : base(new StageComparer(stagedProject))
        {
            
        }
    }
}
