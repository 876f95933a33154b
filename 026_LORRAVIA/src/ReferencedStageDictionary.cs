using System.Collections.Generic;
using LORRAVIA.StageFactors;

namespace LORRAVIA
{
    /// <summary>
    /// A stage dictionary that lets its users reach its project, for values kept per stage on
    /// nodes and mesh triangles (groups, textures, materials).
    /// </summary>
    public class ReferencedStageDictionary<T> : StageDictionary<T>
    {
        public ReferencedStageDictionary(IStagedProject proj, T defaultValue) : base(proj, defaultValue)
        {
        }

        public ReferencedStageDictionary(ReferencedStageDictionary<T> other) : base(other)
        {
        }

        /// <summary>
        /// The project whose stages key this dictionary.
        /// </summary>
        public IStagedProject proj
        {
            get { return _proj; }
        }

        /// <summary>
        /// True only when a value is set at exactly this stage.
        /// </summary>
        public bool ContainsKeyExplicit(Stage stage)
        {
            return ContainsKey(stage);
        }

        /// <summary>
        /// Sets the value at the stage and drops the values set after it, so the value holds from
        /// the stage to the end.
        /// </summary>
        public void UpdateAndPropagate(Stage stage, T value)
        {
            RemoveAfter(stage);
            Add(stage, value);
        }

        public void copyFrom(ReferencedStageDictionary<T> other)
        {
            CopyFrom(other);
        }
    }
}
