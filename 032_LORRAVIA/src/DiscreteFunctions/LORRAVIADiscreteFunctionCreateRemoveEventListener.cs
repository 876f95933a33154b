/*
 * Keeps discrete function nodes in the geometry graph in step with property and material changes.
 * The creation handler reacts to node creation, property assignment and material definition events
 * and asks its identifier whether a node is needed. It then looks up the discrete function for
 * each new property and adds it to the graph if the graph has no node with that UUID. The removal
 * handler mirrors this for node deletion and the same change events, looking up the function for
 * the old property and removing it only if the graph has it.
 */
using System.Collections.Generic;

namespace LORRAVIA.DiscreteFunctions
{
    public class ViewCreateEventHandler :
        INodeCreatedHandleable,
        INodePropertyAssignmentChangedHandleable,
        IMaterialDefinitionChangedHandleable
    {
        private readonly IViewCreatable _identifier;
        private readonly IFunctionInquirer _inquirer;

        public ViewCreateEventHandler(IViewCreatable identifier, IFunctionInquirer inquirer)
        {
            _identifier = identifier;
            _inquirer = inquirer;
        }

        /// <summary>
        /// Only newProp is used to find the function; oldProp is passed only to the identifier's
        /// check.
        /// </summary>
        public void HandleMaterialDefinitionChanged(ICAD3DProject proj, PropertyData newProp, PropertyData oldProp)
        {
            if (!_identifier.IsCreatableOnMaterialDefinitionChanged(proj, newProp, oldProp))
            {
                return;
            }

            CreateDiscreteFunctionNode(proj.GeomGraph, newProp);
        }

        /// <summary>
        /// The identifier supplies the properties to handle through properties_to_add, and each one
        /// gets its own lookup and node.
        /// </summary>
        public void HandleNodesCreated(CAD3DGraph graph, IEnumerable<GeometryNode> nodes)
        {
            if (!_identifier.IsCreatableOnGeometryNodesCreated(graph.StagedProject, nodes, out var properties_to_add))
            {
                return;
            }

            foreach (PropertyData p in properties_to_add)
            {
                CreateDiscreteFunctionNode(graph, p);
            }
        }

        public void HandlePropertyChanged(ICAD3DProject proj, GeometryNode target, PropertyData newProp, PropertyData oldProp)
        {
            if (!_identifier.IsCreatableOnPropertyAssignmentChanged(proj, newProp, oldProp))
            {
                return;
            }

            CreateDiscreteFunctionNode(proj.GeomGraph, newProp);
        }

        /// <summary>
        /// Does nothing when the inquirer finds no function; the UUID check keeps a repeated event
        /// from creating a second node for the same function.
        /// </summary>
        private void CreateDiscreteFunctionNode(CAD3DGraph graph, PropertyData prop)
        {
            DiscreteFunctionStrengthFunction df = _inquirer.InquiryDiscreteFunctionByProperty(graph.StagedProject, prop);
            if (df == null)
            {
                return;
            }

            if (!graph.hasNode(df.UUID))
            {
                graph.CreateNewDiscreteFunctionNode(df);
            }
        }
    }

    public class ViewCRemovalEventHandler :
        INodeDeletedHandleable,
        INodePropertyAssignmentChangedHandleable,
        IMaterialDefinitionChangedHandleable
    {
        private readonly IViewRemovable _identifier;
        private readonly IFunctionInquirer _inquirer;

        public ViewCRemovalEventHandler(IViewRemovable identifier, IFunctionInquirer inquirer)
        {
            _identifier = identifier;
            _inquirer = inquirer;
        }

        /// <summary>
        /// Removal looks up the function from oldProp, the property being replaced, while newProp
        /// only feeds the identifier's check.
        /// </summary>
        public void HandleMaterialDefinitionChanged(ICAD3DProject proj, PropertyData newProp, PropertyData oldProp)
        {
            if (!_identifier.IsRemovableOnMaterialPropertyChanged(proj, newProp, oldProp))
            {
                return;
            }

            RemoveDiscreteFunctionNode(proj.GeomGraph, oldProp);
        }

        /// <summary>
        /// Each property listed by the identifier is removed in turn.
        /// </summary>
        public void HandleNodeDeleted(CAD3DGraph graph, GeometryNode node)
        {
            if (!_identifier.IsRemovableOnNodeDeleted(graph.StagedProject, node, out var properties_to_remove))
            {
                return;
            }

            foreach (PropertyData p in properties_to_remove)
            {
                RemoveDiscreteFunctionNode(graph, p);
            }
        }

        public void HandlePropertyChanged(ICAD3DProject proj, GeometryNode target, PropertyData newProp, PropertyData oldProp)
        {
            if (!_identifier.IsRemovableOnPropertyAssignmentChanged(proj, newProp, oldProp))
            {
                return;
            }

            RemoveDiscreteFunctionNode(proj.GeomGraph, oldProp);
        }

        /// <summary>
        /// Does nothing when no function is found or the graph has no node with its UUID, so a
        /// repeated event leaves the graph as it is.
        /// </summary>
        private void RemoveDiscreteFunctionNode(CAD3DGraph graph, PropertyData prop)
        {
            DiscreteFunctionStrengthFunction df = _inquirer.InquiryDiscreteFunctionByProperty(graph.StagedProject, prop);
            if (df == null)
            {
                return;
            }

            if (graph.hasNode(df.UUID))
            {
                graph.RemoveDiscreteFunctionNode(df);
            }
        }
    }
}
