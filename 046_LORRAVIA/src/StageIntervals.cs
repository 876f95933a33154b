using System;
using System.Linq;
using LORRAVIA.Model;
using System.Collections.Generic;

namespace LORRAVIA
{
    /// <summary>
    /// A collection of stage intervals.  Each interval <i>j</i> is a pair <i> s_{j} := (in_{j}, rm_{j}) </i>. Given a collection
    /// <i>S = \{s_{j}: 1 &lt;= j &lt;= n\} </i>, this class represent a collection that is built up of sets in <i>S</i>.
    ///
    /// <para>Subsets to be created: </para>
    /// <item> <i>S_{IU} = \{b_{j} = union(s_j; forall s_i /subset S\) such that s_i is overlapping with s_j\} </i></item>
    /// <item> <i>S_{U} = \{b_{j}:= union\(s_k; s_k /in flatten(forall i; s_i /in S_{\RU\}, and s_k is included in s_i\} \) </i></item>
    /// </summary>
    public class StageIntervals
    {
        private IStagedProject _proj;

        /// <summary>
        /// When set, both derived lists are stale. They are rebuilt only on the next read of either
        /// property.
        /// </summary>
        private bool _stages_changed; // if yes, some stagings have been added or removed, recalculate when access corresponding fields, delay calculation!

        private List<System.Tuple<Stage, Stage>> _intervals; // a collection of individual intervals derived from stages

        private List<System.Tuple<Stage, Stage>> _contiguous_intervals; // calculated from updated _intervals
        private List<System.Tuple<Stage, Stage>> _unique_intervals; // calculated from updated _intervals

        public StageIntervals(IStagedProject p)
        {
            _proj = p;

            _intervals = new List<System.Tuple<Stage, Stage>>();
            _contiguous_intervals = new List<System.Tuple<Stage, Stage>>();
            _unique_intervals = new List<System.Tuple<Stage, Stage>>();
        }

        /// <summary>
        /// Get contiguous intervals of stagings. Contiguous intervls are computed from updated _intervals, so they cannot be changed by Stagings class at all, they are
        /// actually derived properties. The elements in Tuple list are ordered.
        /// </summary>
        public IReadOnlyList<Tuple<Stage, Stage>> ContiguousIntervals
        {
            get
            {
                if (_stages_changed)
                {
                    // Contiguous intervals must be rebuilt first, because unique intervals are
                    // computed from them.
                    update_contiguous_intervals();
                    update_unique_intervals();
                    _stages_changed = false;
                }
                return _contiguous_intervals.AsReadOnly();
            }
        }

        /// <summary>
        /// Get unique intervals of stagings. Unique intervls are computed from updated _contiguous_intervals, so they cannot be changed by Stagings class at all, they are
        /// actually derived properties. The elements in Tuple list are ordered, that is, the tuple at low index is strictly less than tuple at high index.
        /// </summary>
        public IReadOnlyList<Tuple<Stage, Stage>> UniqueIntervals
        {
            get
            {
                if (_stages_changed)
                {
                    update_contiguous_intervals();
                    update_unique_intervals();
                    _stages_changed = false;
                }
                return _unique_intervals.AsReadOnly();
            }
        }

        /// <summary>
        /// Store a new staging pair.
        /// </summary>
        /// <param name="in_stage"></param>
        /// <param name="rm_stage"></param>
        public void AddStaging(Stage in_stage, Stage rm_stage)
        {
            if (_intervals == null)
            {
                _intervals = new List<Tuple<Stage, Stage>> { new System.Tuple<Stage, Stage>(in_stage, rm_stage) };
            }
            else
            {
                _intervals.Add(new System.Tuple<Stage, Stage>(in_stage, rm_stage));
                // This comparer orders by install stage only, so intervals with equal install
                // stages compare equal. List.Sort is not stable, so their relative order can
                // change.
                _intervals.Sort(delegate(Tuple<Stage, Stage> x, Tuple<Stage, Stage> y)
                {
                    // Keeping the list sorted by install stage is what lets
                    // update_contiguous_intervals merge in a single pass.
                    if (_proj.lessThan(x.Item1, y.Item1))
                        return -1;
                    else if (_proj.lessThanOrEqual(x.Item1, y.Item1))
                        return 0;
                    else
                        return 1;
                });
            }

            _stages_changed = true;
        }

        /// <summary>
        /// Remove a exsiting staging tuple.
        /// </summary>
        /// <param name="in_stage"></param>
        /// <param name="rm_stage"></param>
        public void RmStaging(Stage in_stage, Stage rm_stage)
        {
            if (_intervals == null)
            {
                return;
            }

            for (int i = 0; i < _intervals.Count(); i++)
            {
                var staging = _intervals[i];
                Stage in_s = staging.Item1;
                Stage rm_s = staging.Item2;

                if (in_s == in_stage && rm_s == rm_stage)
                {
                    // Only the first matching pair is removed, so duplicate pairs must be removed
                    // one call at a time. The changed flag is set even when nothing matched.
                    _intervals.RemoveAt(i);
                    break;
                }
            }

            _stages_changed = true;
        }

        public bool DoStagesOverlap(Stage s1, Stage r1, Stage s2, Stage r2)
        {
            // Intervals are half-open, from install up to but not including removal. Example:
            // (1,3) and (3,5) only touch and do not overlap.
            bool result_1 = (_proj.lessThanOrEqual(s1, s2) && _proj.lessThan(s2, r1));
            // This overlaps when the second interval ends inside the first.
            bool result_2 = (_proj.lessThan(s1, r2) && _proj.lessThanOrEqual(r2, r1));
            // This overlaps when the first interval starts inside the second.
            bool result_3 = (_proj.lessThanOrEqual(s2, s1) && _proj.lessThan(s1, r2));

            return (result_1 || result_2 || result_3);
        }

        // s is included between s1 and r1.
        public bool Contains(Stage s1, Stage r1, Stage s)
        {
            return (_proj.lessThanOrEqual(s1, s) && _proj.lessThan(s, r1));
        }


        public bool Enclose(Stage s1, Stage r1, Stage s2, Stage r2)
        {
            return _proj.lessThanOrEqual(s1, s2) && _proj.lessThanOrEqual(r2, r1);
        }

        public Tuple<Stage, Stage> Intersect(Stage s1, Stage r1, Stage s2, Stage r2)
        {
            if (!DoStagesOverlap(s1, r1, s2, r2))
            {
                return null;
            }

            // The later start and the earlier end together give the shared part.
            return new Tuple<Stage, Stage>(_proj.lessThan(s1, s2) ? s2 : s1, _proj.lessThan(r1, r2) ? r1 : r2);
        }

        // returns set difference of "s1,r1" and "s2,r2"
        public List<System.Tuple<Stage, Stage>> Difference(Stage s1, Stage r1, Stage s2, Stage r2)
        {
            var result = new List<System.Tuple<Stage, Stage>>();

            // The second interval lies strictly inside the first, so the remainder is split in two
            // pieces.
            if (_proj.lessThan(s1, s2) && _proj.lessThan(r2, r1))
            {
                result.Add(new Tuple<Stage, Stage>(s1, s2));
                result.Add(new Tuple<Stage, Stage>(r2, r1));
            }
            else if (_proj.lessThan(s1, s2) && _proj.lessThan(s2, r1) && _proj.lessThanOrEqual(r1, r2))
            {
                result.Add(new Tuple<Stage, Stage>(s1, s2));
            }
            else if (_proj.lessThanOrEqual(s2, s1) && _proj.lessThan(s1, r2) && _proj.lessThan(r2, r1))
            {
                result.Add(new Tuple<Stage, Stage>(r2, r1));
            }
            else if (!DoStagesOverlap(s1, r1, s2, r2))
            {
                result.Add(new Tuple<Stage, Stage>(s1, r1));
            }

            return result;
        }

		/// <summary>
		/// Items that are not IJointDuration keep the full BEFORE_FIRST to AFTER_LAST span.
		/// </summary>
		public static void get_stages(GeometryNode gn, out Stage s, out Stage r)
        {
            // Out parameters must be assigned on every path, so the defaults are set first.
            default_stages(out s, out r);

            if (gn is IJointDuration)
            {
                get_iduration_stages(gn as IJointDuration, out s, out r);
            }

            // otherwise the default stages are returned
        }

        /// <summary>
        /// Default stagings for all stagable reinforcements.
        /// </summary>
        /// <param name="s"></param>
        /// <param name="r"></param>
        private static void default_stages(out Stage s, out Stage r)
        {
            s = Stage.BEFORE_FIRST;
            r = Stage.AFTER_LAST;
        }

        #region avaliable stages for different types of reinforcements

        /// <summary>
        /// Returns staging settings for item which conforms to the IJointDuration interface.
        /// </summary>
        /// <returns></returns>
        private static void get_iduration_stages(IJointDuration id, out Stage s, out Stage r)
        {
            if (id == null)
            {
                default_stages(out s, out r);
                return;
            }

            s = id.JointInstallStage;
            r = id.JointRemovalStage;
        }

        #endregion

        /// <summary>
        /// merge and sort the tuple-based collection
        /// </summary>
        private void update_contiguous_intervals()
        {
            _contiguous_intervals = new List<Tuple<Stage, Stage>>();

            if (_intervals == null || !_intervals.Any())
            {
                return;
            }

            Stage stage_in = (_intervals.First()).Item1;
            Stage stage_rm = (_intervals.First()).Item2;

            foreach (System.Tuple<Stage, Stage> pair in _intervals)
            {
                // Because _intervals is sorted by start, a gap closes the current run for good.
                // The first pair overlaps itself and starts the run.
                if (DoStagesOverlap(stage_in, stage_rm, pair.Item1, pair.Item2))
                {
                    // merge overlapping pairs
                    var new_in = pair.Item1;
                    var new_rm = pair.Item2;
                    stage_in = _proj.lessThan(new_in, stage_in) ? new_in : stage_in;
                    // The run keeps the latest removal seen, so a long early interval absorbs
                    // shorter ones after it.
                    stage_rm = _proj.lessThan(stage_rm, new_rm) ? new_rm : stage_rm;
                }
                else
                {
                    _contiguous_intervals.Add(new Tuple<Stage, Stage>(stage_in, stage_rm));
                    stage_in = pair.Item1;
                    stage_rm = pair.Item2;
                }
            }

            // Add last pair
            _contiguous_intervals.Add(new Tuple<Stage, Stage>(stage_in, stage_rm));

            // The result is sorted again with the same comparer, which compares starts only.
            _contiguous_intervals.Sort(delegate(Tuple<Stage, Stage> x, Tuple<Stage, Stage> y)
            {
                if (_proj.lessThan(x.Item1, y.Item1))
                    return -1;
                else if (_proj.lessThanOrEqual(x.Item1, y.Item1))
                    return 0;
                else
                    return 1;
            });
        }

        /// <summary>
        /// The elements in each pair must be sorted in a non-decreasing order.
        /// 
        /// If any of pairs are overlapped, filter out the overlapping stages. The number of output pairs is N - 1, N is number of valid counted stages.
        /// When N = 1, 0 pairs will be created.
        /// </summary>
        private void update_unique_intervals()
        {
            _unique_intervals = new List<Tuple<Stage, Stage>>();

            // An empty _intervals list leaves the result empty, whatever is left in
            // _contiguous_intervals.
            if (_intervals == null || !_intervals.Any())
            {
                return;
            }

            foreach (System.Tuple<Stage, Stage> cpair in _contiguous_intervals)
            {
                HashSet<Stage> valid_stages = new HashSet<Stage>();

                List<int> overlap_indices;

                // Stages from every original interval overlapping this block are collected into a
                // set, so shared boundaries appear only once.
                if (do_intervals_overlaps(cpair.Item1, cpair.Item2, out overlap_indices))
                {
                    foreach (int index in overlap_indices)
                    {
                        valid_stages.Add(_intervals[index].Item1);
                        valid_stages.Add(_intervals[index].Item2);
                    }
                }

                var sorted_stages = valid_stages.ToList();
                sorted_stages.Sort(delegate(Stage x, Stage y)
                {
                    if (_proj.lessThan(x, y))
                        return -1;
                    else if (_proj.lessThanOrEqual(x, y))
                        return 0;
                    else
                        return 1;
                });

                int first_indx = 0;
                for (int i = 1; i < sorted_stages.Count(); i++)
                {
                    // Adjacent sorted boundaries form consecutive pairs. Example: boundaries 1,3,5
                    // give (1,3) and (3,5), so N boundaries give N-1 pairs.
                    _unique_intervals.Add(new Tuple<Stage, Stage>(sorted_stages[first_indx], sorted_stages[i]));
                    first_indx++;
                }
            }
        }

        private bool do_intervals_overlaps(Stage in_stage, Stage rm_stage, out List<int> overlapping_intervals)
        {
            overlapping_intervals = new List<int>();

            for (int i = 0; i < _intervals.Count; i++)
            {
                Stage in_s = _intervals[i].Item1;
                Stage rm_s = _intervals[i].Item2;

                // collect the indices of intervals overlapping the given one
                if (DoStagesOverlap(in_s, rm_s, in_stage, rm_stage))
                {
                    overlapping_intervals.Add(i);
                }
            }

            return overlapping_intervals.Any();
        }
    }
}
