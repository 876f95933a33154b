/*
 * Rebuilds the derived solids of one or more embankments as children of this operation node each
 * time perform runs. The node's single parent is the rail geometry, held in parent slot 0. perform
 * first clears all children, then walks each embankment's left and right layers, or its symmetric
 * layers. For every solid in a layer it creates one DerivedGeometryNode and assigns that layer's
 * after-material to every stage from the layer's change stage onward.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using LORRAVIA;

using devDept.Eyeshot.Entities;

namespace RS3
{
    public sealed class EmbankmentNode : OperationNode
    {
        public ObservableCollection<EmbankmentInfo> Embankments;
        public bool MultipleEmbankments;
        public List<Dictionary<EmbankmentLayer.EmbankmentType, List<string>>> StageIds;
        public List<Dictionary<EmbankmentLayer.EmbankmentType, List<string>>> AfterMaterialIds;

        public EmbankmentNode(string uid, string name, GeometryNode rail, CAD3DGraph graph) : base(uid, name, graph)
        {
            NodeType += "Embankment";
            FileLabel = "EmbankmentNode";
            // This reserves the one parent slot, so the Rail setter can write index 0 on the next
            // line.
            growParents(1);
            Rail = rail;
        }

        public GeometryNode Rail
        {
            // Yields null if slot 0 holds something that is not a GeometryNode.
            get { return Parents[0] as GeometryNode; }
            private set { setParent(0, value); }
        }

        public override bool perform()
        {
            // Clearing first means that calling perform again replaces the children instead of
            // adding duplicates.
            clearChildren();

            foreach (EmbankmentInfo embankment in Embankments)
            {
                // The int return only lets the lambda fit Func; the callers below ignore it.
                Func<IList<EmbankmentLayer>, int> addToModelGraph = (layers) =>
                {
                    foreach (EmbankmentLayer layer in layers)
                    {
                        foreach (Entity entity in layer.Solids)
                        {
                            // add to model graph
                            string nodeName = embankment.Name + " " + layer.Name;
                            // Each solid gets a fresh Guid, so the children receive new ids on
                            // every perform.
                            DerivedGeometryNode node = new DerivedGeometryNode(
                                Guid.NewGuid().ToString(),
                                nodeName,
                                null, entity, this,
                                GeomGraph, true, false, null, null);

                            addChild(node);

                            // Set stage materials
                            bool seen = false;
                            foreach (Stage s in GeomGraph.StagedProject.Stages)
                            {
                                // Stages are visited in project order, and once the change stage
                                // is met, seen stays true. Example: with stages S1 to S4 and
                                // change stage S2, the material goes to S2, S3 and S4 but not S1;
                                // if the change stage is not in the list, no stage gets it.
                                if (seen || s.Equals(layer.ChangeStage))
                                {
                                    seen = true;
                                    node.ApplyProperty(s, layer.AfterMaterial.Material);
                                }
                            }
                        }
                    }

                    return 0;
                };

                // A non-symmetric embankment contributes both its left and right layers; a
                // symmetric one contributes only its SymmetricLayers.
                if (embankment.IsNotSymmetric)
                {
                    addToModelGraph(embankment.LeftLayers);
                    addToModelGraph(embankment.RightLayers);
                }
                else
                {
                    addToModelGraph(embankment.SymmetricLayers);
                }
            }

            return true;
        }
    }
}
