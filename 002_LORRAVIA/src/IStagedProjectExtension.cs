/*
 * Extension methods on IStagedProject that sort, compare, step through and look up stages, built
 * on the project's lessThan, lessThanOrEqual, getIndex, next and previous. BEFORE_FIRST and
 * AFTER_LAST act as bounds around the project's stage list, so stepping from one of them clamps or
 * enters the list. DetermineStageIntervals sorts the given stages together with both bounds and
 * walks from each sorted stage to the next with NextStage, collecting the stages in between.
 * ConstructStage2HeadOfInterval builds on those intervals, mapping each collected stage to the
 * first stage of its interval.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LORRAVIA
{
    public static class IStagedProjectExtension
    {
        public static bool SortStages(this IStagedProject proj, List<Stage> stages)
        {
            if ((proj?.Stages == null) || !proj.Stages.Any() ||
                (stages == null) || !stages.Any())
                return false;
            // The comparer returns -1 when x comes first and 0 when lessThanOrEqual holds but
            // lessThan does not; otherwise it returns 1. The caller's list is sorted in place.
            stages.Sort((Stage x, Stage y) => proj.lessThan(x, y) ? -1 : (proj.lessThanOrEqual(x, y) ? 0 : 1));
            return true;
        }

        public static bool StagesAreEqual(this IStagedProject proj, Stage s0, Stage s1)
        {
            // Only s0 is checked for membership in the project; the result compares the indices
            // the project reports for both stages.
            if ((s0 != null) && (s1 != null) &&
                (proj?.Stages != null) && proj.Stages.Contains(s0))
                return proj.getIndex(s0) == proj.getIndex(s1);
            return false;
        }

        public static Stage NextStage(this IStagedProject proj, Stage stage)
        {
            if ((proj?.Stages == null) || !proj.Stages.Any() || (stage == null))
                return null;
            if (stage == Stage.BEFORE_FIRST) return proj.Stages.First();
            if (stage == Stage.AFTER_LAST) return Stage.AFTER_LAST;
            return proj.next(stage);
        }

        public static Stage PreviousStage(this IStagedProject proj, Stage stage)
        {
            if ((proj?.Stages == null) || !proj.Stages.Any() || (stage == null))
                return null;
            if (stage == Stage.BEFORE_FIRST) return Stage.BEFORE_FIRST;
            if (stage == Stage.AFTER_LAST) return proj.Stages.Last();
            return proj.previous(stage);
        }

        public static Stage GetStage(this IStagedProject proj, string uid)
        {
            if ((uid == null) || (uid == SerialHierarchicalDocumentWithMetadata.NULL_DATA))
                return Stage.AFTER_LAST; //By default, return AFTER_LAST if UID is NULL.
            if (uid.Equals(Stage.AFTER_LAST.UID)) return Stage.AFTER_LAST;
            if (uid.Equals(Stage.BEFORE_FIRST.UID)) return Stage.BEFORE_FIRST;
            if (proj?.Stages != null)
            {
                // SingleOrDefault throws if two project stages share this UID. An unknown UID
                // falls back to AFTER_LAST, the same as null or NULL_DATA.
                var result = proj.Stages.SingleOrDefault(s => s.UID == uid);
                return (result != null) ? result : Stage.AFTER_LAST;
            }
            return Stage.AFTER_LAST;
        }

        public static bool ConstructStage2HeadOfInterval(this IStagedProject proj, IEnumerable<Stage> stages,
                                                         out Dictionary<Stage, Stage> s2h)
        {
            s2h = null;
            if (!DetermineStageIntervals(proj, stages, out List<List<Stage>> intervals))
                return false;
            s2h = new Dictionary<Stage, Stage>();
            foreach (var interval in intervals.Where(interval => (interval != null) && interval.Any()))
            {
                var head = interval.First();
                if (head == null) continue;
                foreach (var stage in interval.Where(stage => stage != null))
                {
                    if (!s2h.ContainsKey(stage))
                        s2h.Add(stage, head);
                }
            }
            // stages is non-null here because the interval step succeeded, so the result is true
            // when any stage was mapped.
            return stages.Any() == s2h.Any();
        }

        public static bool DetermineStageIntervals(this IStagedProject proj,
                                                   IEnumerable<Stage> stages,
                                                   out List<List<Stage>> intervals)
        {
            intervals = null;
            if ((proj?.Stages == null) || !proj.Stages.Any() ||
                (stages == null) || !stages.Any())
                return false;
            // Distinct drops repeated stages, including bounds the caller already passed, so no
            // interval is built between a stage and itself.
            var stagesAsList = new List<Stage>(stages.Concat(new[]
            {
                Stage.BEFORE_FIRST, Stage.AFTER_LAST
            }).Distinct());
            if (!SortStages(proj, stagesAsList)) return false;
            intervals = new List<List<Stage>>();
            for (var i = 0; i < (stagesAsList.Count - 1); ++i)
            {
                var begin = stagesAsList[i];
                var end = stagesAsList[i + 1];
                var interval = new List<Stage>();
                // With project stages A, B, C, D and input {B, D}, the sorted list is
                // BEFORE_FIRST, B, D, AFTER_LAST. The pairs give [A] and [B, C], then a run that
                // starts at D.
                do
                {
                    // Bounds are stepped over but never stored, so a gap before the first given
                    // stage yields only the project stages inside it.
                    if ((begin != Stage.BEFORE_FIRST) && (begin != Stage.AFTER_LAST))
                        interval.Add(begin);
                    begin = NextStage(proj, begin);
                }
                while (proj.lessThan(begin, end));
                if (interval.Any())
                    intervals.Add(interval);
            }
            return intervals.Any();
        }
    }
}
