/*
 * A section node in the geometry graph, whose SingleSectionData is stored as an applied property
 * on every stage and read back from the first stage of the graph's staged project. Changes inside
 * that data are re-raised on the node as "SectionData". Until the graph has at least one stage the
 * data reads as null. Siblings are found through the children of the parent operation.
 */
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using devDept.Graphics;
using EntityOperators.Map;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace LORRAVIA
{
    public class SectionNode : GeometryNode
    {

        public SectionNode(string uid, string name, SingleSectionData singleSectionData, CAD3DGraph graph) : base(uid, name, null, null, null, graph, false, false, null, null)
        {
            EntityType = "Section";

            this.FileLabel = $"{nameof(SectionNode)}";

            // inject the section data...
            this.SingleSectionData = singleSectionData;
        }

        /// <summary>
        /// Returns true unconditionally for section nodes.
        /// </summary>
        public override bool getShouldUseViewForExport()
        {
            return true;
        }
        /// <summary>
        /// Every change inside the data is forwarded under the single name "SectionData", so
        /// listeners cannot tell which field changed.
        /// </summary>
        private void SingleSectionData_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) => this.RaisePropertyChanged("SectionData");
        public SingleSectionData SingleSectionData
        {
            get
            {
                // Returns null when the graph, its staged project or its stage list is missing or
                // empty; otherwise it returns whatever the first stage holds, cast to
                // SingleSectionData.
                if (this.GeomGraph?.StagedProject?.Stages != null && this.GeomGraph.StagedProject.Stages.Count > 0)
                    return this.AppliedProperties[this.GeomGraph.StagedProject.Stages.First()] as SingleSectionData;
                return null;
            }
            set
            {
                // The comparison goes through the getter, so while the graph has no stages the
                // current value reads as null and any non-null value is applied and subscribed.
                if (this.SingleSectionData != value)
                {
                    // Unhook the old data first so it stops raising "SectionData" on this node
                    // once it is replaced.
                    if (this.SingleSectionData != null)
                        this.SingleSectionData.PropertyChanged -= this.SingleSectionData_PropertyChanged;
                    this.ApplyPropertyForAllStages(value);
                    value.PropertyChanged += this.SingleSectionData_PropertyChanged;
                }
            }
        }


        /// <summary>
        /// Returns null, not an empty list, when there is no parent operation. Children that are
        /// not SectionNode become null entries because of the "as" cast.
        /// </summary>
        public IList<SectionNode> GetSiblings(bool includeMyself = false)
        {
            if (this.ParentOperation != null)
            {
                var siblings = new List<SectionNode>();
                foreach (var s in ParentOperation.Children)
                {
                    if (includeMyself || s != this)
                        siblings.Add(s as SectionNode);
                }
                return siblings;
            }

            return null;
  
        }

    }
}
