using System.Collections.Specialized;
using LORRAVIA;

namespace JointBlock_Model
{
    /// <summary>
    /// A load applied to the blocks.
    /// </summary>
    public class JointBlockLoadConditions : LoadConditions
    {
        public JointBlockLoadConditions(IStagedProject project) : base(project)
        {
        }

        /// <summary>
        /// The model has one stage, so a change of stages leaves the load as it is.
        /// </summary>
        public override void OnPreviewStagesChange(object sender, NotifyCollectionChangedEventArgs args)
        {
        }
    }
}
