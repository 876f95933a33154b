using System.Collections.Specialized;
using LORRAVIA;

namespace JointBlock_Model
{
    /// <summary>
    /// A support pressure applied to the free faces of the blocks: a load written under its own
    /// file label.
    /// </summary>
    public class SupportPressureConditions : LoadConditions
    {
        public new const string FILELABEL = "Support Pressure Property";

        public SupportPressureConditions(IStagedProject project) : base(project)
        {
            FileLabel = FILELABEL;
        }

        /// <summary>
        /// The model has one stage, so a change of stages leaves the pressure as it is.
        /// </summary>
        public override void OnPreviewStagesChange(object sender, NotifyCollectionChangedEventArgs args)
        {
        }
    }
}
