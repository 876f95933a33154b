using System.Collections.Specialized;
using LORRAVIA;

namespace JointBlock_Model
{
    /// <summary>
    /// The seismic load on the blocks: a coefficient along a direction.
    /// </summary>
    public class JointBlockSeismicLoading : SeismicLoading
    {
        public JointBlockSeismicLoading(IStagedProject project) : base(project)
        {
        }

        /// <summary>
        /// The model has one stage, so a change of stages leaves the loading as it is.
        /// </summary>
        public override void OnPreviewStagesChange(object sender, NotifyCollectionChangedEventArgs args)
        {
        }
    }
}
