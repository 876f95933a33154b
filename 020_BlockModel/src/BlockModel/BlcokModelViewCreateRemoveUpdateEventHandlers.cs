/*
 * Keeps the graph's block-model node and its view in step with project events. Each handler class
 * receives events such as nodes created or deleted, a property assignment changed or a material
 * definition changed; the creation handler also receives a block-model database read. Each handler
 * asks its injected identifier whether the event calls for action, and only then acts. Creation
 * and removal both resolve the material function through the shared IFunctionInquirer. Creation
 * adds a block-model node when the graph has no node with that ID, and removal deletes the
 * block-model node whose UID matches the ID derived from the property. The update handler leaves
 * the graph alone and refreshes the matching BlockModelView instead.
 */
using BlockModel;
using LORRAVIA;
using System.Collections.Generic;
using System.Linq;

namespace BlockModel
{
    /// <summary>
    /// Every entry point of this handler funnels into CreateBlockModelNode, so the check against
    /// duplicate nodes lives in one place.
    /// </summary>
    public class BlockModelViewCreateEventHandler :
    INodeCreatedHandleable
    , INodePropertyAssignmentChangedHandleable
    , IMaterialDefinitionChangedHandleable
    , IBlockModelDatabaseRead
    {

        readonly IBlockModelViewCreatable _identifier;
        readonly IFunctionInquirer _inquirer;
        public BlockModelViewCreateEventHandler(IBlockModelViewCreatable identifier, IFunctionInquirer inquirer)
        {
            _identifier = identifier;
            _inquirer = inquirer;
        }

        public void HandleMaterialDefinitionChanged(ICAD3DProject proj, PropertyData newProp, PropertyData oldProp)
        {
            if (!_identifier.IsCreatableOnMaterialDefinitionChanged(proj, newProp, oldProp))
            {
                return;
            }
            CreateBlockModelNode(proj.GeomGraph, newProp);
        }

        public void HandleNodesCreated(CAD3DGraph graph, IEnumerable<GeometryNode> nodes)
        {
            // The identifier also returns, through the out parameter, the properties that call for
            // a node. Each one leads to a creation attempt, but the hasNode check keeps repeats
            // from adding more than one node per ID.
            if (!_identifier.IsCreatableOnGeometryNodesCreated(graph.StagedProject, nodes, out var propertyDatas))
            {
                return;
            }

            foreach (var prop in propertyDatas)
            {
                CreateBlockModelNode(graph, prop);
            }
        }

        public void HandlePropertyChanged(ICAD3DProject proj, GeometryNode target, PropertyData newProp, PropertyData oldProp)
        {
            if (!_identifier.IsCreatableOnPropertyAssignmentChanged(proj, newProp, oldProp))
            {
                return;
            }
            CreateBlockModelNode(proj.GeomGraph, newProp);
        }

        private void CreateBlockModelNode(CAD3DGraph graph,PropertyData prop)
        {
            // The node is keyed by the material function the inquirer finds for the staged
            // project, not by prop; when none is found, nothing is created.
            if(!_inquirer.InqueryMaterialFunction(graph.StagedProject, out var materialFunctionInformation))
            {
                return;
            }

            // Skipping an existing ID makes repeated events harmless. The cast requires the graph
            // to implement IBlockModelGraph, otherwise it throws InvalidCastException.
            if (!(graph.hasNode(materialFunctionInformation.ID)))
            {
                ((IBlockModelGraph)graph).CreateNewBlockModelNode(materialFunctionInformation);
            }
        }

        public void HandleBlockModelDatabaseRead(CAD3DGraph graph)
        {
            if (_identifier.IsCreatableOnBlockModelDatabaseAvailable(graph.StagedProject))
            {
                // There is no triggering property here, so null is passed; CreateBlockModelNode
                // looks the material function up from the project alone.
                CreateBlockModelNode(graph, null);
            }
        }
    }

    public class BlockModelViewRemovalEventHandler
    : INodeDeletedHandleable
    , INodePropertyAssignmentChangedHandleable
    , IMaterialDefinitionChangedHandleable
    {
        readonly IBlockModelViewRemovable _identifier;
        readonly IFunctionInquirer _inquirer;
        public BlockModelViewRemovalEventHandler(IBlockModelViewRemovable identifier, IFunctionInquirer inquirer)
        {
            _identifier = identifier;
            _inquirer = inquirer;
        }

        public void HandleMaterialDefinitionChanged(ICAD3DProject proj, PropertyData newProp, PropertyData oldProp)
        {
            if (!_identifier.IsRemovableOnMaterialPropertyChanged(proj, newProp, oldProp))
            {
                return;
            }
            // The pre-change property is passed, since the ID to remove is derived from it rather
            // than from the new value.
            RemoveBlockModelNode(proj.GeomGraph, oldProp);
        }

        public void HandleNodeDeleted(CAD3DGraph graph, GeometryNode node)
        {
            // The identifier returns the properties tied to the deleted node; each is resolved to
            // an ID and checked against the block-model node.
            if (!_identifier.IsRemovableOnNodeDeleted(graph.StagedProject, node, out var propertyDatas))
            {
                return;
            }

            foreach (var prop in propertyDatas)
            {
                RemoveBlockModelNode(graph, prop);
            }
        }

        public void HandlePropertyChanged(ICAD3DProject proj, GeometryNode target, PropertyData newProp, PropertyData oldProp)
        {
            if (!_identifier.IsRemovableOnPropertyAssignmentChanged(proj, newProp, oldProp))
            {
                return;
            }
            RemoveBlockModelNode(proj.GeomGraph, oldProp);
        }

        private void RemoveBlockModelNode(CAD3DGraph graph,PropertyData prop)
        {
            // Nothing is removed when the property yields no material-function ID.
            if(!_inquirer.InqueryMaterialFunctionIDFromProperty(graph.StagedProject, prop, out var id))
            {
                return;
            }
            // Only the first node with the block-model role is considered.
            var bmNode = graph.Nodes.FirstOrDefault(n => n.Role == CAD3DGraph.BLOCK_MODEL);
            // The node is removed only when its UID matches the property's material function
            // ID.
            if(bmNode is not null && bmNode.UID == id)
            {
                ((IBlockModelGraph)graph).RemoveBlockModelNode(bmNode.UID);
            }
        }
    }

    public class BlockModelViewUpdateEventHandler
    : IMaterialDefinitionChangedHandleable
    {
        readonly IBlockModelViewUpdatable _identifier;
        readonly IFunctionInquirer _inquirer;

        private CADProjectViewContext _viewContext;
        public BlockModelViewUpdateEventHandler(IBlockModelViewUpdatable identifier, IFunctionInquirer inquirer, CADProjectViewContext viewContext)
        {
            _identifier = identifier;
            _inquirer = inquirer;
            _viewContext = viewContext;
        }

        public void HandleMaterialDefinitionChanged(ICAD3DProject proj, PropertyData newProp, PropertyData oldProp)
        {
            if (!_identifier.IsUpdatableOnMaterialPropertyChanged(proj, newProp, oldProp))
            {
                return;
            }
            // The project is passed as IStagedProject. The view found under the function's ID is
            // refreshed only when it is a BlockModelView.
            if (_inquirer.InqueryMaterialFunction(proj as IStagedProject, out var bmFuncInfo))
            {
                if(_viewContext.GetViewForGeometryFromUID(bmFuncInfo.ID) is BlockModelView bmView)
                {
                    // The view is updated first, so the property-changed notification raised next
                    // follows the refresh.
                    bmView.force_update();
                    bmView.OnRaiseViewedGeometryListPropertyChanged();
                }
                
            }
        }
    }

}
