using System;
using System.Collections.Generic;
using System.Linq;

namespace LORRAVIA.StageFactors
{
    /// <summary>
    /// A value that changes from stage to stage. Only the stages where a value is set are stored
    /// (the explicit entries, ordered by the project's stage order). The value at a stage is the
    /// one set at the latest stage at or before it; before the first entry it is the default
    /// value. For example, with entries at stages 1 and 3, stage 2 gives the value of stage 1 and
    /// stage 4 the value of stage 3. Entries must be removed before their stage leaves the
    /// project, since the order comes from the project.
    /// </summary>
    public class StageDictionary<T> : SortedDictionary<Stage, T>
    {
        protected readonly IStagedProject _proj;
        private T _defaultValue;

        public StageDictionary(IStagedProject proj, T defaultValue) : base(new StageComparer(proj))
        {
            _proj = proj;
            _defaultValue = defaultValue;
        }

        /// <summary>
        /// A new dictionary with the same entries, project and default value; the values
        /// themselves are shared, not copied.
        /// </summary>
        public StageDictionary(StageDictionary<T> other) : base(other, other.Comparer)
        {
            _proj = other._proj;
            _defaultValue = other._defaultValue;
        }

        #region Values at a stage

        /// <summary>
        /// The value in force at the stage: the value of the latest entry at or before it, else
        /// the default value. A null stage gives the default value.
        /// </summary>
        public new T this[Stage stage]
        {
            get
            {
                TryGetValue(stage, out T value);
                return value;
            }
        }

        /// <summary>
        /// Gives the value in force at the stage (see the indexer). Returns false for a null
        /// stage, or when no entry lies at or before the stage and there is no default value.
        /// </summary>
        public new bool TryGetValue(Stage stage, out T value)
        {
            value = _defaultValue;
            if (stage == null)
                return false;

            bool found = false;
            foreach (var entry in OrderedStageValues())
            {
                if (!IsAtOrBefore(entry.Key, stage))
                    break;
                value = entry.Value;
                found = true;
            }
            return found || value != null;
        }

        private bool IsAtOrBefore(Stage entryStage, Stage stage)
        {
            if (_proj == null)
                return entryStage == stage;
            return _proj.lessThanOrEqual(entryStage, stage);
        }

        public T GetDefaultValue()
        {
            return _defaultValue;
        }

        public void SetDefaultValue(T value)
        {
            _defaultValue = value;
        }

        /// <summary>
        /// The first value, in stage order, of the given type; the default value counts last.
        /// </summary>
        public TT GetFirstOfType<TT>()
        {
            foreach (var value in OrderedValues().Concat(new[] { _defaultValue }))
            {
                if (value is TT typed)
                    return typed;
            }
            return default(TT);
        }

        /// <summary>
        /// True when the stage is one of the project's stages (the sentinels are not).
        /// </summary>
        public bool ProjectContainsStage(Stage stage)
        {
            return stage != null && _proj != null && _proj.getIndex(stage) >= 0;
        }

        #endregion

        #region Explicit entries

        /// <summary>
        /// The explicit entries in the project's current stage order.
        /// </summary>
        public List<KeyValuePair<Stage, T>> OrderedStageValues()
        {
            return this.OrderBy(entry => entry.Key, Comparer).ToList();
        }

        public List<T> OrderedValues()
        {
            return OrderedStageValues().Select(entry => entry.Value).ToList();
        }

        /// <summary>
        /// A copy of the explicit entries.
        /// </summary>
        public SortedDictionary<Stage, T> StageValues
        {
            get { return new SortedDictionary<Stage, T>(this, Comparer); }
        }

        /// <summary>
        /// The stage of the first explicit entry, or null when there is none.
        /// </summary>
        public Stage FirstStage
        {
            get { return OrderedStageValues().Select(entry => entry.Key).FirstOrDefault(); }
        }

        public Stage LastStage
        {
            get { return OrderedStageValues().Select(entry => entry.Key).LastOrDefault(); }
        }

        /// <summary>
        /// Sets the value from the stage on; a value already set at that stage is replaced.
        /// </summary>
        public new void Add(Stage stage, T value)
        {
            base[stage] = value;
        }

        /// <summary>
        /// Sets the value at the stage, like Add; entries at later stages stay.
        /// </summary>
        public void Update(Stage stage, T value)
        {
            base[stage] = value;
        }

        public void AddRange(IEnumerable<(Stage, T)> entries)
        {
            foreach (var entry in entries)
            {
                Add(entry.Item1, entry.Item2);
            }
        }

        /// <summary>
        /// Removes the entries of the stages after the given one, so its value holds to the end.
        /// </summary>
        public void RemoveAfter(Stage stage)
        {
            foreach (Stage later in Keys.Where(key => _proj.lessThan(stage, key)).ToList())
            {
                Remove(later);
            }
        }

        public void RemoveKeys(IEnumerable<Stage> stages)
        {
            foreach (Stage stage in stages)
            {
                Remove(stage);
            }
        }

        /// <summary>
        /// Takes the entries and the default value of the other dictionary.
        /// </summary>
        public void CopyFrom(StageDictionary<T> other)
        {
            Clear();
            foreach (var entry in other)
            {
                base[entry.Key] = entry.Value;
            }
            _defaultValue = other._defaultValue;
        }

        /// <summary>
        /// Drops each entry that repeats the value of the entry before it, since it changes
        /// nothing; the values at all stages stay the same.
        /// </summary>
        public void Arxive()
        {
            bool first = true;
            T previous = default(T);
            foreach (var entry in OrderedStageValues())
            {
                if (!first && EqualityComparer<T>.Default.Equals(entry.Value, previous))
                {
                    Remove(entry.Key);
                    continue;
                }
                first = false;
                previous = entry.Value;
            }
        }

        #endregion
    }
}
