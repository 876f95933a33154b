/*
 * Wraps a block model with material in a primitive geometry node of the CAD graph, marked with the
 * block-model role and as non-deletable, and follows changes of the graph's global offset. The
 * block model can later be replaced through SetBlockModel, which leaves the node's geometry as it
 * is.
 */
namespace LORRAVIA
{
    public class BlockModelNode : PrimitiveGeomNode, ISpecialPrimitiveGeomNode, INotExportableGeometryNode, ITaggable
    {
        const string BLOCK_MODEL_NON_DELETABLE_MSG = "This is material property";
        const string BLOCK_MODEL_FILE_LABEL = "BlockModelNode";

        public BlockModelNode(string uid,
                              string name,
                              devDept.Eyeshot.Entities.Entity origEnt,
                              devDept.Eyeshot.Entities.Entity cleanEnt,
                              CAD3DGraph graph,
                              BlockModel.BlockModelWithMaterial blockModel) :
            base(uid: uid, name: name, origEnt: origEnt, cleanEnt: cleanEnt, graph: graph, requiresSubEntities: false)
        {
            // Role and GroupRole both come from CAD3DGraph.BLOCK_MODEL, so the node and its group
            // report the same role.
            Role = CAD3DGraph.BLOCK_MODEL;
            FileLabel = BLOCK_MODEL_FILE_LABEL;
            this.BlockModel = blockModel;
              
            // The graph flags the node as non-deletable and keeps the message to show in that
            // case.
            CAD3DGraph.SetIsNonDeletablePiece(this, true);
            CAD3DGraph.SetNonDeletableMessage(this, BLOCK_MODEL_NON_DELETABLE_MSG);
        }

        public string GroupRole => CAD3DGraph.BLOCK_MODEL;

        public override string GetGroupRole() => GroupRole;

        #region Block Model
        public BlockModel.BlockModelWithMaterial BlockModel { get; private set; }

        public void SetBlockModel(BlockModel.BlockModelWithMaterial blockModel)
        {
            // Assigns only when the new value differs by the != comparison; passing null clears
            // the block model.
            if (blockModel != this.BlockModel)
            {
                this.BlockModel = blockModel;
            }
        }

        public override void OnGraphGlobalOffsetChanged(object sender, PropertyChangedExtendedEventArgs args)
        {
            switch (args.PropertyName)
            {
                // Only a change of the global offset is handled; any other property notice falls
                // to the empty default.
                case string propertyName when propertyName == CAD3DGraph.GLOBAL_OFFSET:
                    // The old value is cast to Vector3D, giving null if it is not one, and the
                    // graph is assumed to be a CAD3DGraph so its current offset can be read.
                    updateOnGlobalOffsetChangeWithoutCleanEntity(args.OldValue as devDept.Geometry.Vector3D, (this.GeomGraph as CAD3DGraph).GlobalOffset);
                    break;
                default:
                    break;
            }
        } 
        #endregion
    }
}
