/*
 * A geometry node that owns a MultiSectionData and registers it as the applied property of the
 * project's first stage. The graph's project must therefore have at least one stage when the node
 * is built.
 */
using Newtonsoft.Json;

namespace LORRAVIA
{
    public class MultiSectionNode : GeometryNode
    {
        private MultiSectionData _multiSectionData;

        public MultiSectionNode(string uid, string name, MultiSectionData multiSectionData, CAD3DGraph graph) : base(uid, name, null, null, null, graph, false, false)
        {
            FileLabel = "MultiSectionNode";

            var stage = graph.StagedProject.Stages[0];
            //Set stage property
            AppliedProperties.Add(stage, multiSectionData);
            _multiSectionData = multiSectionData;
        }

        #region Properties
        public MultiSectionData MultiSectionData
        {
            get { return _multiSectionData; }
            // Replacing the data here does not change the entry added to AppliedProperties in the
            // constructor.
            set
            {
                if (_multiSectionData != value)
                {
                    _multiSectionData = value;
                    RaisePropertyChanged(nameof(MultiSectionData));
                }
            }
        }
        #endregion
    }
}
